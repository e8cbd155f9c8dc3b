using System.Collections.Generic;
using UnityEngine;

public class ContentMgr : SingletonMonoBehaviour<ContentMgr>
{
	private GameObject zObj;

	public List<ContentAssistantItem> contents = new List<ContentAssistantItem>();

	[System.Serializable]
	public class ContentAssistantItem
	{
		public GameObject go;
		public string objectName;
	}

	#region Get

	/// <summary>
	/// Spawns a pooled copy and returns its component T. Gives default when the key is not
	/// registered, and null when the object has no T.
	/// </summary>
	public T GetItem<T>(string key) where T : Component
	{
		var zObj = GetItem(key);
		return zObj
			? zObj.GetComponent<T>()
			: default(T);
	}

	public T GetPrefab<T>(string key) where T : Component
	{
		var zObj = GetPrefab(key);
		return zObj
			? zObj.GetComponent<T>()
			: default(T);
	}

	public GameObject GetItem(string key)
	{
		// The first entry whose objectName matches wins. LeanPool reuses a despawned instance when
		// one is available.
		var findItem = this.contents.Find(x => x.objectName == key);
		if (findItem != null)
			return Lean.LeanPool.Spawn(findItem.go);
		return null;
	}

	public GameObject GetPrefab(string key)
	{
		var findItem = this.contents.Find(x => x.objectName == key);
		if (findItem != null)
			return findItem.go;
		return null;
	}

	public T GetItem<T>(string key, Vector3 position) where T : Component
	{
		zObj = GetItem(key);
		zObj.transform.position = position;

		return zObj.GetComponent<T>();
	}

	public GameObject GetItem(string key, Vector3 position)
	{
		zObj = GetItem(key);
		zObj.transform.position = position;

		return zObj;
	}

	public GameObject GetItem(string key, Vector3 position, Quaternion rotation)
	{
		zObj = GetItem(key, position);
		zObj.transform.rotation = rotation;

		return zObj;
	}

	public GameObject GetItem(string key, Transform parent, Vector3 localPosition)
	{
		zObj = GetItem(key);
		zObj.transform.SetParent(parent);
		// Scale and local position are set after SetParent, which keeps the world transform, so a
		// reused instance does not carry its old placement.
		zObj.transform.localScale = Vector3.one;
		zObj.transform.localPosition = localPosition;

		return zObj;
	}

	public GameObject GetItem(string key, Transform parent, Vector3 localPosition, Vector3 localScale)
	{
		zObj = GetItem(key);
		zObj.transform.SetParent(parent);
		zObj.transform.localScale = localScale;
		zObj.transform.localPosition = localPosition;

		return zObj;
	}

	#endregion

	#region Release

	/// <summary>
	/// Objects from GetItem go back to the pool here instead of being destroyed; delay 0 returns
	/// them at once.
	/// </summary>
	public void Despawn(GameObject go)
	{
		Lean.LeanPool.Despawn(go, 0f);
	}

	#endregion
}

/*
 * Resolves named content entries to prefabs and hands out pooled instances of them through
 * LeanPool. Each lookup scans the serialized contents list for the first entry whose objectName
 * equals the key. GetPrefab returns the stored asset, while GetItem spawns a pooled copy, and the
 * positioning overloads build on the plain GetItem(key) before they adjust the transform.
 * Instances go back to the pool through Despawn.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContentMgr : SingletonMonoBehaviour<ContentMgr>
{
	/// <summary>
	/// Overwritten by each positioning overload with the instance it has just spawned.
	/// </summary>
	private GameObject spawnedObj;

	public List<ContentAssistantItem> contents = new List<ContentAssistantItem>();

	[System.Serializable]
	public class ContentAssistantItem
	{
		public GameObject go;
		public string objectName;
	}

	#region Get

	/// <summary>
	/// Unity's object-to-bool check makes an unknown key return null here instead of calling
	/// GetComponent.
	/// </summary>
	public T GetItem<T>(string key) where T : Component
	{
		var go = GetItem(key);
		return go
			? go.GetComponent<T>()
			: default(T);
	}

	public T GetPrefab<T>(string key) where T : Component
	{
		var go = GetPrefab(key);
		return go
			? go.GetComponent<T>()
			: default(T);
	}

	public GameObject GetItem(string key)
	{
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
		spawnedObj = GetItem(key);
		spawnedObj.transform.position = position;

		return spawnedObj.GetComponent<T>();
	}

	public GameObject GetItem(string key, Vector3 position)
	{
		spawnedObj = GetItem(key);
		spawnedObj.transform.position = position;

		return spawnedObj;
	}

	public GameObject GetItem(string key, Vector3 position, Quaternion rotation)
	{
		spawnedObj = GetItem(key, position);
		spawnedObj.transform.rotation = rotation;

		return spawnedObj;
	}

	public GameObject GetItem(string key, Transform parent, Vector3 localPosition)
	{
		spawnedObj = GetItem(key);
		// SetParent keeps the world transform by default, so scale and local position are assigned
		// after it to take effect in the parent's space; this overload always resets the scale to
		// one.
		spawnedObj.transform.SetParent(parent);
		spawnedObj.transform.localScale = Vector3.one;
		spawnedObj.transform.localPosition = localPosition;

		return spawnedObj;
	}

	public GameObject GetItem(string key, Transform parent, Vector3 localPosition, Vector3 localScale)
	{
		spawnedObj = GetItem(key);
		spawnedObj.transform.SetParent(parent);
		spawnedObj.transform.localScale = localScale;
		spawnedObj.transform.localPosition = localPosition;

		return spawnedObj;
	}

	#endregion

	#region Release

	public void Despawn(GameObject go)
	{
		// A zero delay returns the instance to its pool immediately.
		Lean.LeanPool.Despawn(go, 0f);
	}

	#endregion
}

// Stand-in for Lean Pool v1 (Carlos Wilkes, namespace Lean): Spawn reuses a despawned clone of the prefab or instantiates one; Despawn deactivates at once.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lean
{
    public static class LeanPool
    {
        static readonly Dictionary<GameObject, GameObject> prefabOfClone = new Dictionary<GameObject, GameObject>();
        static readonly Dictionary<GameObject, Stack<GameObject>> freeClones = new Dictionary<GameObject, Stack<GameObject>>();
        static LeanPoolHolder holder;

        /// <summary>An active clone of the prefab at the scene root, position zero; a despawned clone is reused first.</summary>
        public static GameObject Spawn(GameObject prefab)
        {
            GameObject clone = null;
            if (freeClones.TryGetValue(prefab, out var free))
                while (free.Count > 0 && !clone) clone = free.Pop();
            if (!clone) clone = Object.Instantiate(prefab);
            prefabOfClone[clone] = prefab;
            clone.transform.SetParent(null, false);
            clone.transform.localPosition = Vector3.zero;
            clone.transform.localRotation = Quaternion.identity;
            clone.SetActive(true);
            return clone;
        }

        /// <summary>
        /// Deactivates a spawned clone at once (after delay seconds when given) and keeps it, under a hidden
        /// object, for the next Spawn of its prefab. An object the pool did not spawn is destroyed.
        /// </summary>
        public static void Despawn(GameObject clone, float delay = 0f)
        {
            if (!clone)
            {
                Debug.LogWarning("LeanPool: despawning a null clone");
                return;
            }
            if (delay > 0f)
            {
                Holder.StartCoroutine(DespawnLater(clone, delay));
                return;
            }
            if (!prefabOfClone.TryGetValue(clone, out var prefab))
            {
                Debug.LogWarning("LeanPool: " + clone.name + " was not spawned by the pool; destroying it");
                Object.Destroy(clone);
                return;
            }
            prefabOfClone.Remove(clone);
            clone.SetActive(false);
            clone.transform.SetParent(Holder.transform, false);
            if (!freeClones.TryGetValue(prefab, out var free)) freeClones[prefab] = free = new Stack<GameObject>();
            free.Push(clone);
        }

        static IEnumerator DespawnLater(GameObject clone, float delay)
        {
            yield return new WaitForSeconds(delay);
            if (clone) Despawn(clone);
        }

        static LeanPoolHolder Holder
        {
            get
            {
                if (holder) return holder;
                var go = new GameObject("[LeanPool]");
                Object.DontDestroyOnLoad(go);
                return holder = go.AddComponent<LeanPoolHolder>();
            }
        }
    }

    /// <summary>Parent of the despawned clones; runs delayed despawns.</summary>
    sealed class LeanPoolHolder : MonoBehaviour
    {
    }
}

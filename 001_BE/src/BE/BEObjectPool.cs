/*
 * Reuses copies of prefabs instead of creating new ones each time. Spawn pops a parked copy of the
 * prefab, or makes a new one and records which prefab it came from. Despawn hides a copy, puts it
 * under the pool and pushes it onto its prefab's stack. Only copies that Spawn made are taken
 * back.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BE
{
    /// <summary>Reuses the symbol objects shown on the reels instead of creating them per spin.</summary>
    public class BEObjectPool : MonoBehaviour
    {
        readonly Dictionary<GameObject, Stack<GameObject>> free = new Dictionary<GameObject, Stack<GameObject>>();
        /// <summary>
        /// Records each copy made here against its prefab. Despawn uses it to find the right stack
        /// and ignores objects that are not in it.
        /// </summary>
        readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

        public GameObject Spawn(GameObject prefab, Transform parent)
        {
            Stack<GameObject> stack;
            GameObject instance = null;
            if (free.TryGetValue(prefab, out stack))
            {
                // A destroyed copy compares equal to null in Unity. Such copies are dropped until
                // a live one turns up or the stack runs empty.
                while (stack.Count > 0 && instance == null)
                {
                    instance = stack.Pop();
                }
            }
            if (instance == null)
            {
                instance = Instantiate(prefab);
                prefabOf[instance] = prefab;
            }
            instance.transform.SetParent(parent);
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
            return instance;
        }

        public void Despawn(GameObject instance)
        {
            GameObject prefab;
            if (instance == null || !prefabOf.TryGetValue(instance, out prefab))
            {
                return;
            }
            instance.SetActive(false);
            instance.transform.SetParent(transform);
            Stack<GameObject> stack;
            if (!free.TryGetValue(prefab, out stack))
            {
                stack = new Stack<GameObject>();
                free[prefab] = stack;
            }
            stack.Push(instance);
        }
    }
}

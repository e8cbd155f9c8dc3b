using System.Collections.Generic;
using UnityEngine;

namespace BE
{
    /// <summary>Reuses the symbol objects shown on the reels instead of creating them per spin.</summary>
    public class BEObjectPool : MonoBehaviour
    {
        readonly Dictionary<GameObject, Stack<GameObject>> free = new Dictionary<GameObject, Stack<GameObject>>();
        readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

        public GameObject Spawn(GameObject prefab, Transform parent)
        {
            Stack<GameObject> stack;
            GameObject obj = null;
            if (free.TryGetValue(prefab, out stack))
            {
                while (stack.Count > 0 && obj == null)
                {
                    obj = stack.Pop();
                }
            }
            if (obj == null)
            {
                obj = Instantiate(prefab);
                prefabOf[obj] = prefab;
            }
            obj.transform.SetParent(parent);
            obj.transform.localScale = Vector3.one;
            obj.SetActive(true);
            return obj;
        }

        public void Despawn(GameObject obj)
        {
            GameObject prefab;
            if (obj == null || !prefabOf.TryGetValue(obj, out prefab))
            {
                return;
            }
            obj.SetActive(false);
            obj.transform.SetParent(transform);
            Stack<GameObject> stack;
            if (!free.TryGetValue(prefab, out stack))
            {
                stack = new Stack<GameObject>();
                free[prefab] = stack;
            }
            stack.Push(obj);
        }
    }
}

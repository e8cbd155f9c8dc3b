// Stand-in for UnityEngine.GameObject (Unity engine): hierarchy, components, activation and lifecycle calls, scene wiring.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true, isAsset, dontDestroy, registered;
        internal string tagField = "Untagged";
        Transform transformField;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool register)
        {
            objName = name;
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects outside the UI.
            transformField = new RectTransform();
            Attach(transformField);
            if (register) Register();
        }

        internal void Register()
        {
            foreach (var go in transform.SubtreeObjects())
            {
                if (go.registered) continue;
                go.registered = true;
                UnityHost.objects.Add(go);
                foreach (var c in go.components)
                    if (c is MonoBehaviour mb) UnityHost.behaviours.Add(mb);
            }
        }

        public Transform transform => transformField;
        /// <summary>
        /// Any string is accepted as a tag. Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get => tagField; set => tagField = value; }
        public bool CompareTag(string t) => tagField == t;

        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = transformField; (object)t != null; t = t.parentField)
                    if (!t.gameObject.activeSelfField || t.gameObject.destroyed) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfField || destroyed) return;
            ChangeActivation(this, () => activeSelfField = value);
        }

        // Runs change(), then OnEnable/OnDisable (and first Awake) for every object whose activeInHierarchy flipped.
        internal static void ChangeActivation(GameObject root, Action change)
        {
            var nodes = root.transform.SubtreeObjects();
            var before = nodes.Select(n => n.activeInHierarchy).ToArray();
            change();
            var on = new List<GameObject>();
            for (int i = 0; i < nodes.Count; i++)
            {
                bool now = nodes[i].activeInHierarchy;
                if (before[i] == now) continue;
                if (now) on.Add(nodes[i]);
                else Deactivate(nodes[i]);
            }
            Activate(on);
        }

        internal static void Activate(IEnumerable<GameObject> gos)
        {
            foreach (var go in gos.ToList())
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb) mb.Activate();
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) { mb.Deactivate(); UnityHost.StopCoroutines(mb, null); }
        }

        // ---- components ----
        internal void Attach(Component c)
        {
            c.gameObjectField = this;
            components.Add(c);
            if (registered && c is MonoBehaviour mb) UnityHost.behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add " + type);
                return null;
            }
            // Only the first type of each RequireComponent is added here. Unity also adds the
            // attribute's second and third types.
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && !rc.m_Type0.IsAbstract && GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            var comp = (Component)Activator.CreateInstance(type, true);
            Attach(comp);
            // Unity's AddComponent leaves serialized reference fields null. This stub fills them
            // with new child objects.
            Wiring.Wire(comp);
            if (comp is MonoBehaviour mb && activeInHierarchy) mb.Activate();
            return comp;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb) mb.Shutdown();
            c.destroyed = true;
            components.Remove(c);
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (var go in transform.SubtreeObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (var t = transform; (object)t != null; t = t.parentField)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (var go in UnityHost.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (slash < 0) { if (go.objName == first) return go; continue; }
                if ((object)go.transform.parentField != null || go.objName != first) continue;
                var t = go.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            UnityHost.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tagField == tag);

        // ---- destroy ----
        internal void DestroyTree()
        {
            if (destroyed) return;
            var nodes = transform.SubtreeObjects();
            foreach (var go in nodes)
                if (go.activeInHierarchy) Deactivate(go);
            foreach (var go in nodes)
                foreach (var c in go.components.ToArray())
                    if (c is MonoBehaviour mb) mb.Shutdown();
            transform.Detach();
            foreach (var go in nodes)
            {
                go.destroyed = true;
                foreach (var c in go.components) c.destroyed = true;
                UnityHost.objects.Remove(go);
            }
        }
    }

    // Fills null prefab-style fields of a new component with blank placeholder children, as a scene or prefab would.
    internal static class Wiring
    {
        [ThreadStatic] static List<Type> stack;

        internal static void Wire(Component comp)
        {
            var type = comp.GetType();
            if ((type.Namespace ?? "").StartsWith("UnityEngine")) return;
            stack ??= new List<Type>();
            if (stack.Count >= 6) return;
            stack.Add(type);
            try
            {
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        WireField(comp, f);
            }
            finally { stack.RemoveAt(stack.Count - 1); }
        }

        static void WireField(Component comp, FieldInfo f)
        {
            if (!Cloner.Serialized(f, false) || f.IsDefined(typeof(HideInInspector), false)) return;
            Type ft = f.FieldType;
            bool isGo = ft == typeof(GameObject);
            if (!isGo && (!typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.IsGenericTypeDefinition)) return;
            if (!isGo && (ft == typeof(MonoBehaviour) || ft == typeof(Behaviour) || ft == typeof(Component) || ft.IsAssignableFrom(comp.GetType()) || stack.Contains(ft))) return;
            if ((object)f.GetValue(comp) != null) return;
            var child = new GameObject(f.Name);
            child.transform.SetParent(comp.transform, false);
            object value = isGo ? child : typeof(Transform).IsAssignableFrom(ft) ? child.transform : (object)child.AddComponent(ft);
            f.SetValue(comp, value);
        }
    }
}

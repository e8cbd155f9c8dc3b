// Stand-in for UnityEngine.Object (Unity engine): names, null-when-destroyed, Destroy, Instantiate (hierarchy clone), Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        internal string objName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && (object)c.gameObject != null ? c.gameObject.objName : objName; }
            set { if (this is Component c && (object)c.gameObject != null) c.gameObject.objName = value; else objName = value; }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return !Alive(b);
            if ((object)b == null) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // ---- destroy ----
        public static void Destroy(Object obj)
        {
            if (!Alive(obj)) return;
            UnityHost.ScheduleDestroy(obj, Time.time);
        }
        public static void DestroyImmediate(Object obj) => DestroyNow(obj);

        internal static void DestroyNow(Object obj)
        {
            if (!Alive(obj)) return;
            // Destroying a Transform here destroys its whole GameObject tree, while Unity refuses
            // to destroy a Transform component and logs an error instead.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Transform tr) tr.gameObject.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if ((object)go == null) return;
            // A child object is handled by marking the root of its hierarchy here, while Unity
            // only accepts root GameObjects (or components on them) and warns otherwise.
            go.transform.root.gameObject.dontDestroy = true;
        }

        // ---- find ----
        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type, bool includeInactive = false) => FindObjectsOfType(type, includeInactive).FirstOrDefault();
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();
        // Live scene objects only (prefab templates are assets, not in the scene).
        public static Object[] FindObjectsOfType(Type type, bool includeInactive = false)
        {
            var list = new List<Object>();
            foreach (var go in UnityHost.SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
            }
            return list.ToArray();
        }

        // ---- instantiate ----
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        internal Object ShallowCopy() => (Object)MemberwiseClone();
    }

    // Copies a GameObject hierarchy with its components; references into the copied hierarchy point at the copy.
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)srcGo == null)
            {
                // Objects that are neither GameObjects nor components are copied shallowly here,
                // so reference-type fields such as lists stay shared with the original, while
                // Unity's Instantiate copies them through serialization.
                var copy = original.ShallowCopy();
                copy.destroyed = false;
                copy.objName = original.objName + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = Shell(srcGo, map, pairs);
            root.objName = srcGo.objName + "(Clone)";
            // A clone of an asset always starts active here, even when the template's root is
            // inactive, while Unity keeps the prefab root's active state on the instance.
            if (srcGo.isAsset) root.activeSelfField = true;
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
            if (parent != null) root.transform.Attach(parent);
            if (pos.HasValue) { root.transform.position = pos.Value; root.transform.rotation = rot.Value; }
            else if (parent != null && worldStays) { root.transform.position = srcGo.transform.position; root.transform.rotation = srcGo.transform.rotation; }
            root.Register();
            if (root.activeInHierarchy) GameObject.Activate(root.transform.SubtreeObjects());
            return (Object)map[original];
        }

        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.objName, false);
            g.tagField = src.tagField; g.activeSelfField = src.activeSelfField;
            map[src] = g;
            var st = src.transform; var dt = g.transform;
            map[st] = dt;
            dt.CopyLocal(st);
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                if (c is Behaviour b) ((Behaviour)n).enabledField = b.enabledField;
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in st.children.ToArray())
                Shell(child.gameObject, map, pairs).transform.Attach(dt);
            return g;
        }

        static bool EngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        // Unity copies serialized fields: public or [SerializeField] ones of game types; all fields of engine stand-ins.
        internal static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsStatic || f.IsLiteral) return false;
            if (engine) return true;
            if (f.IsInitOnly) return false;
            if (f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = EngineType(t);
                foreach (var f in t.GetFields(Fields))
                    if (Serialized(f, engine)) f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
            }
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            if (type.IsValueType || v is string || v is Delegate || depth > 6) return v;
            // A reference already copied once is reused through the map, so objects that were
            // shared stay shared in the clone, while Unity's serializer gives each field of a
            // plain serializable class its own copy.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
                return nl;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.Assembly.FullName.StartsWith("System") && type.Assembly != typeof(object).Assembly)
            {
                var n = RuntimeHelpers.GetUninitializedObject(type);
                map[v] = n;
                // All instance fields of a nested serializable object are copied here, private
                // ones included, while Unity only copies public or [SerializeField] fields.
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Fields))
                        if (!f.IsStatic) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
                return n;
            }
            // Values of any other type, dictionaries for example, are put into the clone as the
            // same instance, while Unity does not copy such fields, so its clone keeps what its
            // field initializers built.
            return v;
        }
    }
}

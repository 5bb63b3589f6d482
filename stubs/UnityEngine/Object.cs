// Stand-in for UnityEngine.Object: names, Unity's null rules (a destroyed object equals null and is false),
// Instantiate (copies a GameObject tree) and Destroy (deferred to the end of the frame, as in Unity).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Object
    {
        internal string m_name = "";
        internal bool m_destroyed;

        /// <summary>
        /// A destroyed object still gives and takes its name here, while Unity throws when the name
        /// of a destroyed object is read or set.
        /// </summary>
        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b) { return (object)a == (object)b || (IsNull(a) && IsNull(b)); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other == null ? IsNull(this) : other is Object && this == (Object)other; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static Object Instantiate(Object original) { return Instantiate(original, null); }

        // The copy keeps its local values under the new parent. Copying a component copies its whole GameObject.
        public static Object Instantiate(Object original, Transform parent)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only GameObjects and components can be copied here, and any other Object fails this
            // cast, while Unity also instantiates other Objects such as ScriptableObjects.
            var go = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(go, map);
            copy.m_name = go.m_name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, false);
            else EngineLoop.AddRoot(copy);
            foreach (var pair in map)
            {
                var c = pair.Value as Component;
                if (c != null) CopyFields(pair.Key, c, map);
            }
            if (copy.InScene && copy.activeInHierarchy) copy.Activate(true);
            return map[original];
        }

        static GameObject CloneTree(GameObject go, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(go.m_name, go.transform.GetType(), false);
            copy.m_activeSelf = go.m_activeSelf;
            copy.m_placeholder = go.m_placeholder;
            map[go] = copy;
            map[go.transform] = copy.transform;
            for (int i = 1; i < go.m_components.Count; i++)
            {
                var src = go.m_components[i];
                var c = (Component)Activator.CreateInstance(src.GetType(), true);
                if (c is Behaviour) ((Behaviour)c).m_enabled = ((Behaviour)src).m_enabled;
                map[src] = c;
                copy.Attach(c);
            }
            foreach (var child in go.transform.m_children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.transform.m_parent = copy.transform;
                copy.transform.m_children.Add(cc.transform);
            }
            return copy;
        }

        // Copies what Unity would serialize: for the stand-in's own components every field of a copiable kind,
        // for the game's components the public ones. References into the copied tree point at the copies.
        static void CopyFields(Object src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (var f in CopiedFields(src.GetType()))
            {
                object v = f.GetValue(src);
                object mapped;
                if (TryMap(v, map, out mapped)) f.SetValue(dst, mapped);
            }
        }

        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> CopiedFields(Type type)
        {
            List<FieldInfo> list;
            if (s_fields.TryGetValue(type, out list)) return list;
            list = new List<FieldInfo>();
            for (var t = type; t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool own = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked SerializeField on the game's components are skipped
                    // here, though Unity's Instantiate copies them; skipped fields keep the values
                    // the new component was built with.
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!own && !f.IsPublic)) continue;
                    if (f.DeclaringType == typeof(Transform) && (f.Name == "m_parent" || f.Name == "m_children")) continue;
                    list.Add(f);
                }
            }
            s_fields[type] = list;
            return list;
        }

        static bool TryMap(object v, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            var o = v as Object;
            if (o != null)
            {
                Object m;
                if (map.TryGetValue(o, out m)) result = m;
                return true;
            }
            var array = v as Array;
            if (array != null && array.Rank == 1)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e;
                    if (!TryMap(array.GetValue(i), map, out e)) return false;
                    copy.SetValue(e, i);
                }
                result = copy;
                return true;
            }
            var type = v.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v)
                {
                    object e;
                    if (!TryMap(item, map, out e)) return false;
                    copy.Add(e);
                }
                result = copy;
                return true;
            }
            // A field holding any other class, even one marked Serializable that Unity would copy
            // field by field, is not copied: the copy keeps the value it was built with.
            return false;
        }

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.DestroyLater(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            var go = obj as GameObject;
            if (go != null) go.DestroyTree();
            else ((Component)obj).DestroyComponent();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var root in EngineLoop.Roots())
            {
                var found = root.FindInChildren<T>(false);
                if (found != null) return found;
            }
            return null;
        }
    }
}

// Stand-in for UnityEngine.GameObject: a node of the scene tree holding components, with active flags.
// Blank placeholders (missing prefabs and art) are GameObjects with m_placeholder set: on them GetComponent adds
// a missing component and Transform.Find makes a missing child. Prefab assets (m_asset) are outside the scene.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_placeholder;
        internal bool m_asset;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, typeof(Transform), true) { }

        internal GameObject(string name, Type transformType, bool addRoot)
        {
            m_name = name;
            Attach((Component)Activator.CreateInstance(transformType, true));
            if (addRoot) EngineLoop.AddRoot(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.m_parent)
                    if (!t.gameObject.m_activeSelf) return false;
                return true;
            }
        }

        // In the scene: not destroyed and not part of a prefab asset.
        internal bool InScene
        {
            get
            {
                var t = transform;
                while (t.m_parent != null) t = t.m_parent;
                return !m_destroyed && !t.gameObject.m_asset;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            if (was != activeInHierarchy && InScene) Activate(value);
        }

        // Sends Awake/OnEnable (or OnDisable) through the subtree whose effective active state just changed.
        internal void Activate(bool on)
        {
            if (!m_activeSelf) return;
            foreach (var c in m_components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (on)
                {
                    mb.DoAwake();
                    if (mb.m_enabled) mb.Send(MonoBehaviour.Message.OnEnable);
                }
                else if (mb.m_enabled && mb.m_awoken) mb.Send(MonoBehaviour.Message.OnDisable);
            }
            foreach (var child in transform.m_children.ToArray()) child.gameObject.Activate(on);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            c.OnAttach();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            var mb = c as MonoBehaviour;
            if (mb != null && InScene && activeInHierarchy)
            {
                mb.DoAwake();
                if (mb.m_enabled && !mb.m_destroyed) mb.Send(MonoBehaviour.Message.OnEnable);
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (c is T) return (T)(object)c;
            return m_placeholder ? AddMissing<T>() : default(T);
        }

        // On a placeholder a missing component of a concrete type is added; the Transform fields its prefab would
        // have set point at the placeholder's children named like the fields.
        T AddMissing<T>()
        {
            var type = typeof(T);
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return default(T);
            var c = AddComponent(type);
            foreach (var field in type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance))
                if (typeof(Transform).IsAssignableFrom(field.FieldType) && field.GetValue(c) == null)
                    field.SetValue(c, transform.Find(field.Name));
            return (T)(object)c;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = FindInChildren<T>(includeInactive);
            if (found != null || !m_placeholder) return found;
            // A placeholder that has parts (children) gets the component on a part of its own, named like the type.
            return transform.childCount == 0 ? AddMissing<T>() : transform.Find(typeof(T).Name).gameObject.GetComponent<T>();
        }

        internal T FindInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            foreach (var c in m_components)
                if (c is T) return (T)(object)c;
            foreach (var child in transform.m_children)
            {
                var found = child.gameObject.FindInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components)
                if (c is T) list.Add((T)(object)c);
            foreach (var child in transform.m_children) child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.m_parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (var c in t.gameObject.m_components)
                    if (c is T) return (T)(object)c;
            }
            // On a placeholder, a component that no active object up the chain holds is added to
            // this object itself, not to a parent; Unity returns null here.
            return m_placeholder ? AddMissing<T>() : default(T);
        }

        // Destroys this object and its children now: OnDisable, OnDestroy, then unlinks it from the tree.
        internal void DestroyTree()
        {
            bool live = InScene;
            if (live && activeInHierarchy) Activate(false);
            Transform parent = transform.m_parent;
            if (parent != null) parent.m_children.Remove(transform);
            else EngineLoop.RemoveRoot(this);
            transform.m_parent = null;
            MarkDestroyed(live);
        }

        void MarkDestroyed(bool live)
        {
            foreach (var child in transform.m_children.ToArray()) child.gameObject.MarkDestroyed(live);
            foreach (var c in m_components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (live && mb != null && mb.m_awoken) mb.Send(MonoBehaviour.Message.OnDestroy);
                c.m_destroyed = true;
                c.OnDetach();
            }
            m_destroyed = true;
        }
    }
}

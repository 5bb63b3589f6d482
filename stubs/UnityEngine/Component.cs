// Stand-in for UnityEngine.Component, UnityEngine.Behaviour and UnityEngine.MonoBehaviour.
// MonoBehaviour messages (Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy,
// OnTriggerEnter2D, OnTriggerExit2D) are found by name on the component's type and sent by EngineLoop,
// only to behaviours that are enabled and active in the scene; Start once before the first Update.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_gameObject;

        /// <summary>
        /// In Unity, reading gameObject on a destroyed component throws; this stub keeps returning
        /// the GameObject the component was attached to, even after DestroyComponent.
        /// </summary>
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        internal override string GetName() { return m_gameObject.m_name; }
        internal override void SetName(string value) { m_gameObject.m_name = value; }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        internal virtual void OnAttach() { }
        internal virtual void OnDetach() { }

        internal void DestroyComponent()
        {
            // Unity refuses to destroy a Transform and logs an error; this stub instead destroys
            // the whole GameObject tree.
            if (this is Transform)
            {
                m_gameObject.DestroyTree();
                return;
            }
            var mb = this as MonoBehaviour;
            if (mb != null && m_gameObject.InScene)
            {
                if (mb.m_enabled && m_gameObject.activeInHierarchy) mb.Send(MonoBehaviour.Message.OnDisable);
                if (mb.m_awoken) mb.Send(MonoBehaviour.Message.OnDestroy);
            }
            m_gameObject.m_components.Remove(this);
            m_destroyed = true;
            OnDetach();
        }
    }

    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && !m_destroyed && m_gameObject.InScene && m_gameObject.activeInHierarchy)
                {
                    mb.DoAwake();
                    mb.Send(value ? MonoBehaviour.Message.OnEnable : MonoBehaviour.Message.OnDisable);
                }
            }
        }

        public bool isActiveAndEnabled { get { return m_enabled && !m_destroyed && m_gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal enum Message { Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy, OnTriggerEnter2D, OnTriggerExit2D, Count }

        internal bool m_awoken;
        internal bool m_started;

        internal override void OnAttach() { EngineLoop.AddBehaviour(this); }
        internal override void OnDetach() { EngineLoop.RemoveBehaviour(this); }

        // Live: enabled, active in the scene, not destroyed.
        internal bool Live { get { return isActiveAndEnabled && m_gameObject.InScene; } }

        internal void DoAwake()
        {
            if (m_awoken) return;
            m_awoken = true;
            Send(Message.Awake);
        }

        internal void Send(Message message, object arg = null)
        {
            var method = Methods(GetType())[(int)message];
            if (method == null) return;
            try
            {
                // A message written as an IEnumerator method, such as a coroutine Start, is only
                // invoked here, and an iterator body does not run until it is enumerated, so none
                // of it runs; Unity would start it as a coroutine.
                method.Invoke(this, message >= Message.OnTriggerEnter2D ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                // As in Unity, an exception in a message is logged and the frame goes on.
                Debug.LogError(e.InnerException);
            }
        }

        static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();

        static MethodInfo[] Methods(Type type)
        {
            MethodInfo[] methods;
            if (s_methods.TryGetValue(type, out methods)) return methods;
            methods = new MethodInfo[(int)Message.Count];
            for (int i = 0; i < methods.Length; i++)
            {
                string name = ((Message)i).ToString();
                bool trigger = i >= (int)Message.OnTriggerEnter2D;
                for (var t = type; methods[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethod) continue;
                        var ps = m.GetParameters();
                        if (trigger ? ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(typeof(Collider2D)) : ps.Length == 0)
                        {
                            methods[i] = m;
                            break;
                        }
                    }
                }
            }
            s_methods[type] = methods;
            return methods;
        }
    }
}

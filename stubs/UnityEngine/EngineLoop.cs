// Stand-in for the Unity player's frame loop. This is the entry the host stand-in (stubs/UnityPlayer) drives:
//   EngineLoop.Step(dt)              one frame of dt seconds: Time moves on, Start for new behaviours,
//                                    FixedUpdate + Rigidbody2D steps at Time.fixedDeltaTime (0.02 s) as many
//                                    times as fit, Update, onUpdate (DOTween's tweens), LateUpdate, then the
//                                    destroys asked for during the frame.
//   EngineLoop.Trigger(a, b, enter)  a trigger contact between two objects: OnTriggerEnter2D (or Exit2D) on
//                                    each side's behaviours with the other side's Collider2D (one is added
//                                    if it has none), also on the object holding its Rigidbody2D.
//   EngineLoop.onUpdate              called once per frame after Update (DOTween hooks its tweens here).
// The scene roots are listed by SceneManager.GetActiveScene().GetRootGameObjects().
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        static readonly List<GameObject> s_roots = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<Object> s_destroys = new List<Object>();
        static float s_fixedTime;

        public static event Action onUpdate;

        public static void Step(float dt)
        {
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += dt;

            foreach (var mb in s_behaviours.ToArray())
            {
                if (!mb.m_started && mb.Live)
                {
                    mb.m_started = true;
                    mb.Send(MonoBehaviour.Message.Start);
                }
            }

            s_fixedTime += Time.deltaTime;
            float step = Time.fixedDeltaTime;
            while (s_fixedTime >= step - 1e-6f)
            {
                s_fixedTime -= step;
                Time.deltaTime = step;
                SendAll(MonoBehaviour.Message.FixedUpdate);
                Rigidbody2D.StepAll(step);
                Time.deltaTime = dt * Time.timeScale;
            }

            SendAll(MonoBehaviour.Message.Update);
            if (onUpdate != null) onUpdate();
            SendAll(MonoBehaviour.Message.LateUpdate);

            while (s_destroys.Count > 0)
            {
                var list = s_destroys.ToArray();
                s_destroys.Clear();
                foreach (var o in list) Object.DestroyImmediate(o);
            }
        }

        static void SendAll(MonoBehaviour.Message message)
        {
            foreach (var mb in s_behaviours.ToArray())
                if (mb.m_started && mb.Live) mb.Send(message);
        }

        public static void Trigger(GameObject a, GameObject b, bool enter)
        {
            var ca = ColliderOf(a);
            var cb = ColliderOf(b);
            var message = enter ? MonoBehaviour.Message.OnTriggerEnter2D : MonoBehaviour.Message.OnTriggerExit2D;
            SendTrigger(ca, cb, message);
            SendTrigger(cb, ca, message);
        }

        static Collider2D ColliderOf(GameObject go)
        {
            foreach (var c in go.m_components)
                if (c is Collider2D) return (Collider2D)c;
            return go.AddComponent<BoxCollider2D>();
        }

        static void SendTrigger(Collider2D self, Collider2D other, MonoBehaviour.Message message)
        {
            var go = self.gameObject;
            SendTo(go, other, message);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != go) SendTo(body.gameObject, other, message);
        }

        static void SendTo(GameObject go, Collider2D other, MonoBehaviour.Message message)
        {
            foreach (var c in go.m_components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb != null && mb.Live) mb.Send(message, other);
            }
        }

        internal static void AddRoot(GameObject go)
        {
            if (!go.m_asset && !s_roots.Contains(go)) s_roots.Add(go);
        }
        internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }
        internal static GameObject[] Roots() { return s_roots.ToArray(); }

        internal static void AddBehaviour(MonoBehaviour mb) { s_behaviours.Add(mb); }
        internal static void RemoveBehaviour(MonoBehaviour mb) { s_behaviours.Remove(mb); }

        internal static void DestroyLater(Object o)
        {
            if (!s_destroys.Contains(o)) s_destroys.Add(o);
        }
    }
}

// Stand-in for DOTween's static DOTween class and its ShortcutExtensions, TweenSettingsExtensions and
// TweenExtensions (the calls the game makes: DOMove/DOMoveX/DOMoveY/DOLocalMove/DORotate/DOLocalRotate/DOScale
// on a Transform, DOKill on a component, SetDelay, SetLoops, OnComplete, From, Append, AppendInterval, Insert, Kill).
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static partial class DOTween
    {
        internal static readonly List<Tween> s_tweens = new List<Tween>();
        static bool s_hooked;

        public static Sequence Sequence() { return Add(new Sequence()); }

        internal static T Add<T>(T t) where T : Tween
        {
            if (!s_hooked)
            {
                s_hooked = true;
                EngineLoop.onUpdate += Update;
            }
            s_tweens.Add(t);
            return t;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.m_active) continue;
                t.m_locked = true;
                t.m_elapsed += dt;
                t.Goto(t.m_elapsed);
                if (t.m_complete) Kill(t);
            }
        }

        internal static void Kill(Tween t)
        {
            t.m_active = false;
            s_tweens.Remove(t);
            var s = t as Sequence;
            if (s != null)
                foreach (var child in s.m_children) child.Value.m_active = false;
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in s_tweens.ToArray())
            {
                if (!t.m_active || !ReferenceEquals(t.m_target, target)) continue;
                if (complete) t.Goto(float.MaxValue);
                Kill(t);
                n++;
            }
            return n;
        }

        internal static TweenerCore<T1, Vector3, TOptions> To<T1, TOptions>(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 end, float duration)
            where TOptions : struct
        {
            var t = new TweenerCore<T1, Vector3, TOptions>();
            t.m_target = target;
            t.m_getter = getter;
            t.m_setter = setter;
            t.m_end = end;
            t.m_duration = duration;
            return Add(t);
        }
    }

    public static partial class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, () => target.position,
                v => { var p = target.position; target.position = new Vector3(v.x, p.y, p.z); }, new Vector3(endValue, 0, 0), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, () => target.position,
                v => { var p = target.position; target.position = new Vector3(p.x, v.y, p.z); }, new Vector3(0, endValue, 0), duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = DOTween.To<Quaternion, QuaternionOptions>(target, () => target.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration);
            t.m_rotation = true;
            t.m_rotateMode = mode;
            return t;
        }

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = DOTween.To<Quaternion, QuaternionOptions>(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);
            t.m_rotation = true;
            t.m_rotateMode = mode;
            return t;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        // Kills the tweens whose target is this component; returns how many.
        public static int DOKill(this Component target, bool complete = false)
        {
            return DOTween.KillTarget(target, complete);
        }
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.m_locked) t.m_delay = delay;
            return t;
        }

        // -1 loops for ever.
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (!t.m_locked) t.m_loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_onComplete = action;
            return t;
        }

        // Starts from fromValue instead of the value at the start; setImmediately puts the target there now.
        public static TweenerCore<T1, T2, TPlugOptions> From<T1, T2, TPlugOptions>(this TweenerCore<T1, T2, TPlugOptions> t, T2 fromValue, bool setImmediately = true)
            where TPlugOptions : struct
        {
            // DOTween's From accepts any T2, but this stub casts the value through object to
            // Vector3, so it only works where T2 is Vector3, which is what every shortcut here
            // creates.
            t.m_start = (Vector3)(object)fromValue;
            t.m_hasFrom = true;
            if (setImmediately) t.m_setter(t.m_start);
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(s.m_duration, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (!s.m_locked && s.m_active) s.m_duration += interval;
            return s;
        }

        public static Sequence Insert(this Sequence s, float atPosition, Tween t)
        {
            s.Add(atPosition, t);
            return s;
        }
    }

    public static partial class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (!t.m_active) return;
            if (complete) t.Goto(float.MaxValue);
            DOTween.Kill(t);
        }
    }
}

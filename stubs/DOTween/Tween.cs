// Stand-in for DOTween's Tween, Tweener, Sequence, TweenerCore, TweenCallback and RotateMode.
// A tween plays from the first frame update after it is made, on the Unity stand-in's clock (Time.deltaTime, through
// EngineLoop.onUpdate): it waits its delay, then moves its value from the value at that moment to the end
// value with DOTween's default ease (OutQuad), loops (restarting from the start value) and at the end calls
// OnComplete and is killed. A tween whose target was destroyed is killed quietly, as DOTween's safe mode does.
// As in DOTween, a Sequence takes no tweens once it has started playing; such a tween then plays on its own.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum RotateMode
    {
        Fast = 0,
        FastBeyond360 = 1,
    }

    public abstract partial class Tween
    {
        internal object m_target;
        internal float m_delay;
        internal int m_loops = 1;
        internal TweenCallback m_onComplete;
        internal bool m_active = true;
        internal bool m_locked;
        internal bool m_begun;
        internal bool m_complete;
        internal float m_elapsed;
        internal Sequence m_sequence;

        // Length of one loop, without the delay.
        internal abstract float Duration { get; }
        internal float FullDuration { get { return m_delay + Duration * Math.Max(1, m_loops); } }

        // Puts the tween at time t since it began (its delay included).
        internal abstract void Goto(float t);

        internal void Complete()
        {
            m_complete = true;
            if (m_onComplete != null) m_onComplete();
        }
    }

    public partial class Tweener : Tween
    {
        internal Func<Vector3> m_getter;
        internal Action<Vector3> m_setter;
        internal Vector3 m_start;
        internal Vector3 m_end;
        internal float m_duration;
        internal bool m_hasFrom;
        // For rotations: values are Euler angles; Fast takes the shortest way on each axis.
        internal bool m_rotation;
        internal RotateMode m_rotateMode;

        internal override float Duration { get { return m_duration; } }

        internal override void Goto(float t)
        {
            if (m_complete || !m_active) return;
            var o = m_target as UnityEngine.Object;
            if ((object)o != null && !o)
            {
                DOTween.Kill(this);
                return;
            }
            float local = t - m_delay;
            if (local < 0) return;
            if (!m_begun)
            {
                m_begun = true;
                if (!m_hasFrom) m_start = m_getter();
                if (m_rotation && m_rotateMode == RotateMode.Fast)
                    m_end = m_start + new Vector3(ShortDelta(m_start.x, m_end.x), ShortDelta(m_start.y, m_end.y), ShortDelta(m_start.z, m_end.z));
            }
            if (m_duration <= 0 || (m_loops >= 0 && local >= m_duration * m_loops))
            {
                Set(1);
                Complete();
                return;
            }
            Set((local % m_duration) / m_duration);
        }

        static float ShortDelta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180) d -= 360;
            if (d < -180) d += 360;
            return d;
        }

        // OutQuad ease.
        void Set(float p)
        {
            float e = p * (2 - p);
            m_setter(m_start + (m_end - m_start) * e);
        }
    }

    public sealed partial class Sequence : Tween
    {
        internal readonly List<KeyValuePair<float, Tween>> m_children = new List<KeyValuePair<float, Tween>>();
        internal float m_duration;

        internal override float Duration { get { return m_duration; } }

        // Adds t at the given time; false (t left on its own) once the sequence has started or t is taken.
        internal bool Add(float at, Tween t)
        {
            if (m_locked || !m_active || t == null || !t.m_active || t.m_sequence != null || t.m_locked) return false;
            DOTween.s_tweens.Remove(t);
            t.m_sequence = this;
            m_children.Add(new KeyValuePair<float, Tween>(at, t));
            m_duration = Math.Max(m_duration, at + t.FullDuration);
            return true;
        }

        internal override void Goto(float t)
        {
            if (m_complete || !m_active) return;
            float local = t - m_delay;
            if (local < 0) return;
            m_begun = true;
            foreach (var child in m_children.ToArray())
                if (local >= child.Key) child.Value.Goto(local - child.Key);
            if (local >= m_duration) Complete();
        }
    }
}

namespace DG.Tweening.Core
{
    public partial class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    public partial struct VectorOptions
    {
    }

    public partial struct QuaternionOptions
    {
    }
}

// Stand-in for UnityEngine.CustomYieldInstruction, WaitForSeconds and WaitUntil.
// A coroutine runner asks keepWaiting (true while the wait lasts); as in Unity, MoveNext returns keepWaiting.
// WaitForSeconds counts Time.time (the frame loop's clock) from when it is made.
using System;
using System.Collections;

namespace UnityEngine
{
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed partial class WaitForSeconds : CustomYieldInstruction
    {
        readonly float m_until;

        public WaitForSeconds(float seconds) { m_until = Time.time + seconds; }

        public override bool keepWaiting { get { return Time.time < m_until; } }
    }

    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }

        public override bool keepWaiting { get { return !m_predicate(); } }
    }
}

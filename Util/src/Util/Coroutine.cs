/*
 * Runs iterator-based coroutines cooperatively: one static Manager keeps a linked list and
 * advances each coroutine in Norm state once per Update call, removing the ones that are done or
 * killed. Each step looks at the iterator's Current value to decide whether to wait or move on.
 * Current can be a nested iterator, a list of iterators run side by side, a yield instruction, or
 * a value left to a custom check. Finishing or killing a coroutine invokes its onFinish callback.
 * CoroutineHelper starts coroutines with itself as owner, so they can be counted or stopped
 * together.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    public class Coroutine
    {
        /// <summary>
        /// Update advances only Norm entries and drops Done and Killed ones; entries in any other
        /// state stay in the list untouched.
        /// </summary>
        public enum State
        {
            Norm = 1,
            Paused = 2,
            Done = 3,
            Killed = 4
        }

        /// <summary>
        /// Hook consulted for Current values not otherwise recognised: returning true lets the
        /// iterator advance, false makes it wait another Update.
        /// </summary>
        public delegate bool CustomDone(IEnumerator e);

        public static readonly Manager manager = new Manager();
        public static CustomDone custom;

        public class Manager
        {
            private int id = 0;

            /// <summary>
            /// StartCoroutine takes an instance from this queue when one is available instead of
            /// allocating.
            /// </summary>
            private Queue<Coroutine> m_caches = new Queue<Coroutine>();
            private LinkedList<Coroutine> m_runers = new LinkedList<Coroutine>();

            /// <summary>
            /// Adding a coroutine that is already in the list throws. With executeImmediate, the
            /// first step runs inside the start call rather than on the next Update.
            /// </summary>
            private void Add(Coroutine coroutine, bool executeImmediate = false)
            {
                if (!m_runers.Contains(coroutine))
                {
                    m_runers.AddLast(coroutine);

                    if (executeImmediate)
                    {
                        coroutine.Iterate();
                    }
                }
                else
                {
                    throw new Exception("fuck error");
                }
            }

            internal void Rmv(Coroutine coroutine)
            {
                m_runers.Remove(coroutine);
            }

            internal void Clear()
            {
                m_runers.Clear();
            }

            /// <summary>
            /// The next node is read before acting on the current one, so removing the current node
            /// does not break the walk. A coroutine that finishes in this pass is removed on the
            /// following pass.
            /// </summary>
            public void Update()
            {
                var node = m_runers.First;
                while (node != null)
                {
                    var current = node;
                    node = node.Next;

                    if (current.Value.state == State.Killed
                        || current.Value.state == State.Done)
                    {
                        m_runers.Remove(current);
                    }
                    else if (current.Value.state == State.Norm)
                    {
                        current.Value.Iterate();
                    }
                }
            }

            /// <summary>
            /// Only marks matching coroutines Killed, which fires their onFinish; Update removes
            /// them later. A null owner stops nothing, so ownerless coroutines cannot be stopped
            /// this way.
            /// </summary>
            public void StopAllWithOwner(object ow)
            {
                if (ow != null)
                {
                    var node = m_runers.First;
                    while (node != null)
                    {
                        var current = node;
                        node = node.Next;

                        if (current.Value.m_owner == ow)
                        {
                            current.Value.Kill();
                        }
                    }
                }
            }

            public Coroutine StartCoroutine(IEnumerator e, bool executeImmediate, Action onFinish)
            {
                return StartCoroutine(null, e, executeImmediate, onFinish);
            }

            public Coroutine StartCoroutine(object ow, IEnumerator e, bool executeImmediate, Action onFinish)
            {
                // Every field is reset because a reused instance may still hold the state of an
                // earlier run; the id counter grows on each start.
                var coroutine = m_caches.Count > 0 ? m_caches.Dequeue() : new Coroutine();
                coroutine.m_cm = this;
                coroutine.m_id = ++id;
                coroutine.m_e = e;
                coroutine.m_owner = ow;
                coroutine.m_onFinish = onFinish;
                coroutine.m_state = State.Norm;

                Add(coroutine, executeImmediate);

                return coroutine;
            }

            /// <summary>
            /// Counts the owner's coroutines that are neither Killed nor Done, ignoring finished
            /// entries that Update has not yet removed.
            /// </summary>
            public int Count(object ow)
            {
                int c = 0;

                for (var node = m_runers.First; node != null; node = node.Next)
                {
                    if (node.Value.m_owner == ow && node.Value.state != State.Killed && node.Value.state != State.Done) c++;
                }

                return c;
            }
        }

        private Manager m_cm;
        private int m_id = 0;
        private IEnumerator m_e;
        private object m_owner;
        private Action m_onFinish;

        private State m_state;
        public State state
        {
            get { return m_state; }
        }

        private Coroutine()
        {
        }

        public void Kill()
        {
            if (m_state == State.Norm || m_state == State.Paused)
            {
                m_state = State.Killed;
                if (m_onFinish != null)
                {
                    m_onFinish.Invoke();
                }
            }
        }

        /// <summary>
        /// Returns true while the iterator still has work. A list of iterators advances all its
        /// items in the same step, and the parent moves on only once the list is empty. A nested
        /// iterator is driven until it ends, a yield instruction holds the parent until done, and
        /// any other value is passed to custom or simply advances.
        /// </summary>
        static private bool Iterate(IEnumerator e)
        {
            if (e == null)
            {
                return false;
            }

            var list = e.Current as LinkedList<IEnumerator>;
            if (list != null)
            {
                var node = list.First;
                while (node != null)
                {
                    var current = node;
                    node = node.Next;

                    if (!Iterate(current.Value))
                    {
                        list.Remove(current);
                    }
                }
                // Example: in a list of two iterators where one ends this step, that one is
                // removed and the other remains, so true is returned without advancing e.
                return list.Count > 0 || e.MoveNext();
            }

            var inner = e.Current as IEnumerator;
            if (inner != null)
            {
                // When inner reports finished, e.MoveNext runs in the same step, so the parent
                // resumes without an extra Update of delay.
                return Iterate(inner) || e.MoveNext();
            }

            var instruction = e.Current as IYieldInstruction;
            if (instruction != null)
            {
                if (!instruction.done)
                    return true;
                return e.MoveNext();
            }

            if (custom != null)
            {
                if (custom.Invoke(e))
                    return e.MoveNext();
                return true;
            }

            return e.MoveNext();
        }

        /// <summary>
        /// Marks the coroutine Done and fires onFinish when the iterator ends; the entry stays in
        /// the list until the next Update removes it.
        /// </summary>
        private void Iterate()
        {
            if (!Iterate(m_e))
            {
                m_state = State.Done;
                if (m_onFinish != null)
                {
                    m_onFinish.Invoke();
                }
            }
        }
    }

    /// <summary>
    /// Uses itself as owner, so StopAll and HasRunning see only coroutines started through this
    /// instance; by default the first step runs immediately.
    /// </summary>
    public class CoroutineHelper
    {
        public Coroutine StartCoroutine(IEnumerator e, Action whenFinished = null, bool executeImmediate = true)
        {
            return Coroutine.manager.StartCoroutine(this, e, executeImmediate, whenFinished);
        }

        public void PauseAll()
        {
            PauseFlagAll(true);
        }

        public void UnpauseAll()
        {
            PauseFlagAll(false);
        }

        public void StopAll()
        {
            Coroutine.manager.StopAllWithOwner(this);
        }

        private void PauseFlagAll(bool paused)
        {
        }

        public bool HasRunning()
        {
            return Coroutine.manager.Count(this) > 0;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    public class Coroutine
    {
        public enum State
        {
            Norm = 1,
            Paused = 2,
            Done = 3,
            Killed = 4
        }

        public delegate bool CustomDone(IEnumerator e);

        public static readonly Manager manager = new Manager();
        public static CustomDone custom;

        public class Manager
        {
            private int id = 0;

            private Queue<Coroutine> m_caches = new Queue<Coroutine>();
            private LinkedList<Coroutine> m_runers = new LinkedList<Coroutine>();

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

            public void Update()
            {
                var node = m_runers.First;
                while (node != null)
                {
                    var next = node;
                    node = node.Next;

                    if (next.Value.state == State.Killed
                        || next.Value.state == State.Done)
                    {
                        m_runers.Remove(next);
                    }
                    else if (next.Value.state == State.Norm)
                    {
                        next.Value.Iterate();
                    }
                }
            }

            public void StopAllWithOwner(object ow)
            {
                if (ow != null)
                {
                    var node = m_runers.First;
                    while (node != null)
                    {
                        var next = node;
                        node = node.Next;

                        if (next.Value.m_owner == ow)
                        {
                            next.Value.Kill();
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
                var head = m_caches.Count > 0 ? m_caches.Dequeue() : new Coroutine();
                head.m_cm = this;
                head.m_id = ++id;
                head.m_e = e;
                head.m_owner = ow;
                head.m_onFinish = onFinish;
                head.m_state = State.Norm;

                Add(head, executeImmediate);

                return head;
            }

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

        static private bool Iterate(IEnumerator e)
        {
            if (e == null)
            {
                return false;
            }

            var array = e.Current as LinkedList<IEnumerator>;
            if (array != null)
            {
                var node = array.First;
                while (node != null)
                {
                    var next = node;
                    node = node.Next;

                    if (!Iterate(next.Value))
                    {
                        array.Remove(next);
                    }
                }
                return array.Count > 0 || e.MoveNext();
            }

            var f = e.Current as IEnumerator;
            if (f != null)
            {
                return Iterate(f) || e.MoveNext();
            }

            var y = e.Current as IYieldInstruction;
            if (y != null)
            {
                if (!y.done)
                    return true;
                return e.MoveNext();
            }

            if (custom != null)
            {
                var result = custom.Invoke(e);
                if (result)
                    return e.MoveNext();
                return true;
            }

            return e.MoveNext();
        }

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

        private void PauseFlagAll(bool flag)
        {
        }

        public bool HasRunning()
        {
            return Coroutine.manager.Count(this) > 0;
        }
    }
}

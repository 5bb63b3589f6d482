/*
 * Keeps ordered, duplicate-free lists of callbacks and fires them with zero to three arguments.
 * TParamActions does not remove a handler on Rmv but flags its entry, and each Fire method drops
 * flagged entries as it passes them. Re-adding a flagged handler clears its flag and keeps its
 * position. TListener is a simpler list that removes items immediately, and its Foreach allows
 * removal of the current item.
 */
using System;
using System.Collections.Generic;
using ExtraConstraints;

namespace Util
{
    /// <summary>
    /// The DelegateConstraint marker states that T is meant to be a delegate type; the C# compiler
    /// enforces only the class constraint.
    /// </summary>
    public class TParamActions<[DelegateConstraint] T> where T : class
    {
        protected readonly LinkedList<Param> m_delegators = new LinkedList<Param>();

        protected class Param
        {
            public T act;
            public bool deprecated;
        }

        /// <summary>
        /// Delegates are compared with ==, which is value equality for Delegate, so distinct
        /// instances wrapping the same method and target match.
        /// </summary>
        public void Add(T act)
        {
            Delegate de = act as Delegate;

            var node = m_delegators.First;

            while (node != null)
            {
                if (de == node.Value.act as Delegate)
                {
                    node.Value.deprecated = false;
                    return;
                }

                node = node.Next;
            }

            m_delegators.AddLast(new Param() { act = act, deprecated = false });
        }

        /// <summary>
        /// Only flags the entry, which stays in the list, with empty still false, until a Fire
        /// walks past it or Clear runs. A handler that is not in the list is ignored.
        /// </summary>
        public void Rmv(T act)
        {
            Delegate de = act as Delegate;

            var node = m_delegators.First;

            while (node != null)
            {
                if (de == node.Value.act as Delegate)
                {
                    node.Value.deprecated = true;
                    return;
                }

                node = node.Next;
            }
        }

        public void Clear()
        {
            m_delegators.Clear();
        }

        public bool empty { get { return m_delegators.Count <= 0; } }
    }

    public class ParamActions : TParamActions<Action>
    {
        /// <summary>
        /// The next node is read before invoking, so a handler can call Rmv or Add without breaking
        /// this walk. A handler that is flagged by an earlier one in the same pass is skipped and
        /// removed when reached, and one added during the pass runs in it.
        /// </summary>
        public void Fire()
        {
            var node = m_delegators.First;

            while (node != null)
            {
                var current = node;
                node = node.Next;

                if (current.Value.deprecated)
                {
                    m_delegators.Remove(current);
                }
                else
                {
                    current.Value.act();
                }
            }
        }
    }

    public class Param1Actions<TSender> : TParamActions<Action<TSender>>
    {
        /// <summary>
        /// Same flag-and-sweep walk as ParamActions.Fire, passing sender to each handler that is
        /// not flagged.
        /// </summary>
        public void Fire(TSender sender)
        {
            var node = m_delegators.First;

            while (node != null)
            {
                var current = node;
                node = node.Next;

                if (current.Value.deprecated)
                {
                    m_delegators.Remove(current);
                }
                else
                {
                    current.Value.act(sender);
                }
            }
        }
    }

    public class Param2Actions<TSender, TArg> : TParamActions<Action<TSender, TArg>>
    {
        public void Fire(TSender sender, TArg args)
        {
            var node = m_delegators.First;

            while (node != null)
            {
                var current = node;
                node = node.Next;

                if (current.Value.deprecated)
                {
                    m_delegators.Remove(current);
                }
                else
                {
                    current.Value.act(sender, args);
                }
            }
        }
    }

    public class Param3Actions<TSender, TArg0, TArg1> : TParamActions<Action<TSender, TArg0, TArg1>>
    {
        public void Fire(TSender sender, TArg0 arg0, TArg1 arg1)
        {
            var node = m_delegators.First;

            while (node != null)
            {
                var current = node;
                node = node.Next;

                if (current.Value.deprecated)
                {
                    m_delegators.Remove(current);
                }
                else
                {
                    current.Value.act(sender, arg0, arg1);
                }
            }
        }
    }

    /// <summary>
    /// Unlike TParamActions, removal here is immediate, and duplicates are detected by list.Find,
    /// which uses the default equality of T.
    /// </summary>
    public class TListener<T> where T : class
    {
        public readonly LinkedList<T> list = new LinkedList<T>();

        public void Add(T act)
        {
            var node = list.Find(act);

            if (node == null)
            {
                list.AddLast(act);
            }
        }

        public void Rmv(T act)
        {
            list.Remove(act);
        }

        /// <summary>
        /// Advancing before the callback lets fa remove the current item from the list without
        /// ending the walk.
        /// </summary>
        public void Foreach(Action<T> fa)
        {
            var node = list.First;

            while (node != null)
            {
                var current = node;
                node = node.Next;

                fa(current.Value);
            }
        }
    }
}

/*
 * Map that keeps insertion order. A dictionary maps each key to a Node, and the nodes form a
 * doubly linked list from First (oldest) to Last (newest). Nodes come from an IAlloc and are given
 * back through _Free on Remove and Clear, so a node should not be used after its entry is removed.
 * Node.m_parent records which map owns a node: Remove(Node) ignores detached nodes and rejects
 * nodes of another map. ForEach, Find and FindAll read Next before calling the callback, so the
 * callback may remove the current node.
 */
using System.Collections.Generic;
using System;

namespace Util
{
    public sealed class MapVector<K, V>
    {
        private Dictionary<K, Node> m_caches;
        private IAlloc<Node> m_alloc;
        public Node First { get; private set; }
        public Node Last { get; private set; }

        public MapVector() : this(null, null) { }
        /// <summary>
        /// Null arguments fall back to DefaultObjAlloc&lt;Node&gt;.alloc and the default equality
        /// comparer.
        /// </summary>
        public MapVector(IAlloc<Node> alloc, IEqualityComparer<K> comparer)
        {
            m_alloc = alloc ?? DefaultObjAlloc<Node>.alloc;
            m_caches = new Dictionary<K, Node>(comparer ?? EqualityComparer<K>.Default);
        }

        public int count { get { return m_caches.Count; } }

        public V Get(K k)
        {
            V value;
            TryGetValue(k, out value);
            return value;
        }

        public bool TryGetValue(K k, out V v)
        {
            Node node;
            if (m_caches.TryGetValue(k, out node))
            {
                v = node.Value;
                return true;
            }
            v = default(V);
            return false;
        }

        public bool ContainsKey(K k)
        {
            return m_caches.ContainsKey(k);
        }

        /// <summary>
        /// Does not replace an existing key; it returns false and leaves the value and position
        /// unchanged. New entries are appended at Last.
        /// </summary>
        public bool Add(K k, V v)
        {
            if (!m_caches.ContainsKey(k))
            {
                // Every field is assigned so the node carries no key or links from whatever state
                // the allocator hands it over in.
                var node = m_alloc._Alloc();
                node.m_parent = this;
                node.m_key = k;
                node.m_value = v;
                node.Previous = null;
                node.Next = null;

                if (Last != null)
                {
                    node.Previous = Last;
                    Last.Next = node;
                    Last = node;
                }
                else
                {
                    First = node;
                    Last = node;
                }

                m_caches.Add(k, node);
                return true;
            }
            return false;
        }

        public V Remove(K k)
        {
            Node node;
            if (m_caches.TryGetValue(k, out node))
            {
                var v = node.Value;
                Remove(node);
                return v;
            }

            return default(V);
        }

        /// <summary>
        /// A node with no parent is already removed and yields default(V); a node owned by another
        /// map throws ArgumentException. Otherwise the neighbours are linked to each other and
        /// First or Last move when the node was at an end.
        /// </summary>
        public V Remove(Node node)
        {
            if (node.parent == null)
            {
                return default(V);
            }
            if(node.parent != this)
            {
                throw new ArgumentException();
            }
            var v = node.Value;
            m_caches.Remove(node.Key);

            if (node.Previous != null)
            {
                node.Previous.Next = node.Next;
            }
            if (node.Next != null)
            {
                node.Next.Previous = node.Previous;
            }
            if (node == First) First = First.Next;
            if (node == Last) Last = Last.Previous;

            // Clearing the owner makes a second Remove of the same node return default instead of
            // unlinking again.
            node.m_parent = null;
            m_alloc._Free(node);
            return v;
        }

        /// <summary>
        /// Changes the value in place; the entry keeps its position in the order.
        /// </summary>
        public bool Update(K k, V v)
        {
            Node node;
            if (m_caches.TryGetValue(k, out node))
            {
                node.m_value = v;
                return true;
            }
            return false;
        }

        public void Clear()
        {
            m_caches.Clear();
            for (var node = First; node != null; node = node.Next)
            {
                m_alloc._Free(node);
            }
            First = null;
            Last = null;
        }

        /// <summary>
        /// PopFirst removes the oldest entry and PopLast the newest; both return default(V) when
        /// empty.
        /// </summary>
        public V PopFirst()
        {
            return First == null ? default(V) : Remove(First);
        }
        public V PopLast()
        {
            return Last == null ? default(V) : Remove(Last);
        }

        /// <summary>
        /// Next is read before act runs, so act may remove the current node without breaking the
        /// walk.
        /// </summary>
        public void ForEach(Action<Node> act)
        {
            var node = First;
            while (node != null)
            {
                var current = node;
                node = node.Next;
                act(current);
            }
        }

        public V Find(Predicate<V> pred)
        {
            var node = First;
            while (node != null)
            {
                var current = node;
                node = node.Next;
                if (pred(current.Value)) return current.Value;
            }
            return default(V);
        }
        public IList<V> FindAll(Predicate<V> pred)
        {
            IList<V> rslt = new List<V>(32);
            var node = First;
            while (node != null)
            {
                var current = node;
                node = node.Next;
                if (pred(current.Value))
                {
                    rslt.Add(current.Value);
                }
            }
            return rslt;
        }

        /// <summary>
        /// One entry, linked in insertion order. Only code in the same assembly can set the links
        /// and owner, so outside code cannot corrupt the list.
        /// </summary>
        public class Node
        {
            internal MapVector<K, V> m_parent;
            internal K m_key;
            internal V m_value;

            public MapVector<K, V> parent { get { return m_parent; } }
            public K Key { get { return m_key; } }
            public V Value { get { return m_value; } set { m_value = value; } }
            public Node Previous { get; internal set; }
            public Node Next { get; internal set; }
        }
    }
}

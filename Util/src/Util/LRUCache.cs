/*
 * Least-recently-used cache with a fixed capacity, 1024 unless given. A dictionary maps each key
 * to its node in a linked list ordered from most to least recently used. Lookups and updates move
 * a node to the front; Insert adds at the front and Walk evicts from the back until the count
 * fits. onRmv fires for every evicted or cleared value. Remove, InsertOrReplace, RemoveIfExist and
 * MaxKey throw NotSupportedException.
 */
using System.Collections.Generic;

namespace Util
{
    public sealed class LRUCache<K, V> : ICache<K, V>
    {
        LinkedList<CacheNode> m_nodes = new LinkedList<CacheNode>();
        Dictionary<K, LinkedListNode<CacheNode>> m_caches = new Dictionary<K, LinkedListNode<CacheNode>>();
        /// <summary>
        /// The most entries Walk keeps. With 0, the entry just inserted is evicted at once and
        /// onRmv fires for it.
        /// </summary>
        int m_cacheSize = 1024;

        /// <summary>
        /// Receives the value of each entry evicted by Walk or dropped by DeleteAll.
        /// </summary>
        public readonly Param1Actions<V> onRmv = new Param1Actions<V>();

        public LRUCache()
        {
        }

        public LRUCache(int cacheSize)
        {
            m_cacheSize = cacheSize;
        }

        /// <summary>
        /// Counts as a use, so a hit moves the entry to the front; a miss returns default(V).
        /// </summary>
        public V Get(K k)
        {
            V v;
            TryGetValue(k, out v);
            return v;
        }

        public bool TryGetValue(K k, out V v)
        {
            LinkedListNode<CacheNode> node;
            if (m_caches.TryGetValue(k, out node))
            {
                m_nodes.Remove(node);
                m_nodes.AddFirst(node);
                v = node.Value.value;
                return true;
            }
            v = default(V);
            return false;
        }

        /// <summary>
        /// Does not refresh recency, unlike TryGetValue.
        /// </summary>
        public bool ContainsKey(K k)
        {
            return m_caches.ContainsKey(k);
        }

        /// <summary>
        /// An existing key is ignored: its value is neither replaced nor moved to the front.
        /// </summary>
        public void Insert(K k, V v)
        {
            if (!m_caches.ContainsKey(k))
            {
                CacheNode node = new CacheNode(k, v);
                LinkedListNode<CacheNode> llnode = m_nodes.AddFirst(node);
                m_caches.Add(k, llnode);
                Walk();
            }
        }

        public V Remove(K k)
        {
            throw new System.NotSupportedException();
        }

        public bool Update(K k, V v)
        {
            LinkedListNode<CacheNode> node;
            if (m_caches.TryGetValue(k, out node))
            {
                m_nodes.Remove(node);
                m_nodes.AddFirst(node);
                node.Value.value = v;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fires onRmv for every value from most to least recent before clearing both structures.
        /// </summary>
        public void DeleteAll()
        {
            LinkedListNode<CacheNode> node = m_nodes.First;
            while (node != null)
            {
                CacheNode value = node.Value;
                node = node.Next;
                onRmv.Fire(value.value);
            }

            m_caches.Clear();
            m_nodes.Clear();
        }

        /// <summary>
        /// Scans from most to least recent without refreshing the match's position.
        /// </summary>
        public V Find(System.Predicate<V> pred)
        {
            LinkedListNode<CacheNode> node = m_nodes.First;
            while (null != node)
            {
                if (pred(node.Value.value))
                {
                    return node.Value.value;
                }
                node = node.Next;
            }
            return default(V);
        }

        public void InsertOrReplace(K k, V v)
        {
            throw new System.NotSupportedException();
        }

        public void RemoveIfExist(K k)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// The tail is the least recently used entry, so eviction always takes it first.
        /// </summary>
        void Walk()
        {
            while (m_caches.Count > m_cacheSize)
            {
                var lastNode = m_nodes.Last.Value;
                m_nodes.RemoveLast();
                m_caches.Remove(lastNode.key);
                onRmv.Fire(lastNode.value);
            }
        }

        public IList<V> GetAll()
        {
            var rslt = new List<V>();
            for (var node = m_nodes.First; node != null; node = node.Next)
            {
                rslt.Add(node.Value.value);
            }
            return rslt;
        }

        public K MaxKey()
        {
            throw new System.NotSupportedException();
        }

        class CacheNode
        {
            public K key;
            public V value;

            public CacheNode(K k, V v)
            {
                key = k;
                value = v;
            }
        }
    }
}

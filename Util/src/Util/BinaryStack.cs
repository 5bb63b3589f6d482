/*
 * Keeps items in an array-backed binary heap ordered by a comparer, so the item comparing smallest
 * sits at index 0 and Pop returns it. Add stores a new item at the end and sifts it up; Pop and
 * Remove move the last item into the vacated slot and sift it back into place. The indexer setter
 * replaces an item and sifts in whichever direction the comparison calls for. Indexes returned by
 * Find are raw heap positions, which shift whenever items move.
 */
using System;
using System.Collections.Generic;

namespace Util
{
    public class BinaryStack<T>
    {
        class Comp : IComparer<T>
        {
            Comparison<T> comparison;

            public Comp(Comparison<T> comparison)
            {
                this.comparison = comparison;
            }

            public int Compare(T x, T y)
            {
                return comparison(x, y);
            }
        }

        int m_count;
        T[] m_nodes;
        IComparer<T> m_comp;

        public BinaryStack(IComparer<T> comp, int capcity = 0)
        {
            // Capacities below eight are raised to eight; a null comparer falls back to
            // Comparer<T>.Default.
            if (capcity < 8)
                capcity = 8;
            m_nodes = new T[capcity];
            m_comp = comp ?? Comparer<T>.Default;
            m_count = 0;
        }

        public BinaryStack(Comparison<T> comp):this(new Comp(comp),64)
        {
        }

        public int count { get { return m_count; } }

        public void Add(T item)
        {
            int index = m_count++;
            // The array doubles once the count reaches its length; with length 8, the eighth Add
            // grows it to 16 before storing at index 7.
            if (m_count >= m_nodes.Length)
            {
                T[] oldNodes = m_nodes;
                m_nodes = new T[m_nodes.Length << 1];
                Array.Copy(oldNodes, 0, m_nodes, 0, oldNodes.Length);
            }
            m_nodes[index] = item;
            FilterUp(index);
        }

        public T Pop()
        {
            if (m_count > 0)
            {
                T result = m_nodes[0];
                // The last item fills the root slot and sinks; an empty heap returns default(T)
                // instead of throwing.
                m_nodes[0] = m_nodes[--m_count];
                FilterDown(0);
                return result;
            }
            return default(T);
        }

        /// <summary>
        /// 快速清理，不归还所有已经添加的元素
        /// </summary>
        public void Clear()
        {
            m_count = 0;
        }

        public T Peek()
        {
            return m_count > 0 ? m_nodes[0] : default(T);
        }

        public T this[int index]
        {
            get { return m_nodes[index]; }
            set
            {
                // A new value smaller than the old one can only break order with its ancestors, so
                // it sifts up; a larger one sifts down.
                switch (Math.Sign(m_comp.Compare(m_nodes[index], value)))
                {
                    case 0:
                        m_nodes[index] = value;
                        break;
                    case 1:
                        m_nodes[index] = value;
                        FilterUp(index);
                        break;
                    case -1:
                        m_nodes[index] = value;
                        FilterDown(index);
                        break;
                }
            }
        }

        public T Remove(int index)
        {
            if (index >= count)
            {
                throw new IndexOutOfRangeException();
            }

            T result = m_nodes[index];
            // Moves the last element into the gap and sifts it down or up, whichever restores order.
            m_nodes[index] = m_nodes[--m_count];
            FilterDown(index);
            FilterUp(index);
            return result;
        }

        public int Find(Predicate<T> match)
        {
            for (int i = 0; i < m_count; i++)
            {
                if (match(m_nodes[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        void FilterUp(int index)
        {
            // Parent of index i is (i + 1) / 2 - 1, for example 4 gives 1; the root gives -1 and
            // the climb stops.
            int j = ((index + 1) >> 1) - 1;
            if (j >= 0)
            {
                if (m_comp.Compare(m_nodes[index], m_nodes[j]) < 0)
                {
                    T t = m_nodes[index];
                    m_nodes[index] = m_nodes[j];
                    m_nodes[j] = t;
                    FilterUp(j);
                }
            }
        }

        void FilterDown(int index)
        {
            // cur stays 0 when there is no child; child indexes are at least 1, so 0 stands for
            // none.
            int cur = 0;
            int left = (index << 1) + 1;
            int right = (index << 1) + 2;

            if (left < m_count)
            {
                cur = left;
            }
            if (right < m_count)
            {
                // The smaller child is chosen so that after the swap it is not larger than its
                // sibling.
                if (m_comp.Compare(m_nodes[right], m_nodes[left]) < 0)
                {
                    cur = right;
                }
            }
            if (cur > 0)
            {
                if (m_comp.Compare(m_nodes[cur], m_nodes[index]) < 0)
                {
                    T t = m_nodes[index];
                    m_nodes[index] = m_nodes[cur];
                    m_nodes[cur] = t;
                    FilterDown(cur);
                }
            }
        }
    }
}

/*
 * Circular FIFO queue in an array one slot longer than its usable capacity. front == rear means
 * empty, and full means rear is one slot behind front modulo the array length; the spare slot
 * keeps the two states apart. The default capacity 31 uses a 32-slot array.
 */
using System;

namespace Util
{
    public sealed class LoopQueue<T>
    {
        T[] m_value;
        int m_front;
        int m_rear;

        int m_capcity { get { return m_value.Length; } }
        /// <summary>
        /// With length 32, front 30 and rear 2, (2 - 30 + 32) % 32 = 4 items.
        /// </summary>
        public int Count { get { return (m_rear - m_front + m_capcity) % m_capcity; } }
        public int Capcity { get { return m_capcity - 1; } }

        public bool Full()
        {
            return (m_front % m_capcity) == ((m_rear + 1) % m_capcity);
        }
        public bool Empty()
        {
            return m_front == m_rear;
        }

        public LoopQueue(int capcity = 31)
        {
            m_value = new T[capcity + 1];
            Clear();
        }
        public void Clear()
        {
            m_front = 0;
            m_rear = 0;
        }

        /// <summary>
        /// Clamps count to the number stored, advances front past that many items and returns how
        /// many were dropped. The array slots are not cleared.
        /// </summary>
        public int Discard(int count)
        {
            if (count > Count) count = Count;
            m_front = (m_front + count) % m_capcity;
            return count;
        }

        /// <summary>
        /// Throws OutOfMemoryException when full rather than growing; use EnqueueAndGrowIfFull to
        /// grow.
        /// </summary>
        public void Enqueue(T val)
        {
            if (!Full())
            {
                m_value[m_rear] = val;
                m_rear = ++m_rear % m_capcity;
            }
            else
            {
                throw new OutOfMemoryException("queue is full");
            }
        }

        /// <summary>
        /// On a full queue the array doubles and the items are copied in order to the start. For
        /// example, 31 items in a 32-slot array move to slots 0 to 30 of a 64-slot array, with rear
        /// at 31, before the enqueue.
        /// </summary>
        public void EnqueueAndGrowIfFull(T val)
        {
            if (Full())
            {
                var newArray = new T[m_value.Length * 2];
                int count = Count;
                for (int i = 0; i < count; ++i)
                {
                    newArray[i] = m_value[(i + m_front) % m_capcity];
                }
                m_value = newArray;
                m_front = 0;
                m_rear = count;
            }
            Enqueue(val);
        }

        /// <summary>
        /// Throws OutOfMemoryException when empty. The slot just read keeps its reference until it
        /// is overwritten.
        /// </summary>
        public T Dequeue()
        {
            if (!Empty())
            {
                var val = m_value[m_front];
                m_front = ++m_front % m_capcity;
                return val;
            }
            else
            {
                throw new OutOfMemoryException("queue is empty");
            }
        }

        /// <summary>
        /// Does not check for empty; on an empty queue it returns whatever the front slot holds.
        /// </summary>
        public T Peek()
        {
            return m_value[m_front % m_capcity];
        }

        /// <summary>
        /// Index 0 is the front item, and the index wraps around the array the same way Count does.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < Count) return m_value[(m_front + index) % m_capcity];
                else throw new IndexOutOfRangeException();
            }
            set
            {
                if (index < Count) m_value[(m_front + index) % m_capcity] = value;
                else throw new IndexOutOfRangeException();
            }
        }
    }
}

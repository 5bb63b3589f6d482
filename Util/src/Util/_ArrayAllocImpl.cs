/*
 * Pools arrays in fixed size classes from 1 to 4096 elements, one DataBuffered stack per class,
 * each starting with 32 ready arrays. Alloc and Free choose the class by passing the length to
 * FEMath.PowerOf2 and using the result as an index into memories, whose entries are added smallest
 * first. Requests above 4096 bypass the pool and get a plain new array.
 */
using System.Collections.Generic;



namespace Util
{
    class _ArrayAllocImpl<T>
    {
        const int MinSize = 1;
        const int MaxSize = 4096;
        List<DataBuffered> memories = new List<DataBuffered>(16);

        public _ArrayAllocImpl()
        {
            Add(new DataBuffered(1, 32, 1024));
            Add(new DataBuffered(2, 32, 1024));
            Add(new DataBuffered(4, 32, 1024));
            Add(new DataBuffered(8, 32, 1024));
            Add(new DataBuffered(16, 32, 1024));
            Add(new DataBuffered(32, 32, 1024));
            Add(new DataBuffered(64, 32, 1024));
            Add(new DataBuffered(128, 32, 1024));
            Add(new DataBuffered(256, 32, 1024));
            Add(new DataBuffered(512, 32, 1024));
            Add(new DataBuffered(1024, 32, 4096));
            Add(new DataBuffered(2048, 32, 4096));
            Add(new DataBuffered(4096, 32, 1024));
        }


        void Add(DataBuffered db)
        {
            memories.Add(db);
        }

        public T[] Alloc(int size)
        {
            if (size < MinSize)
            {
                size = MinSize;
            }

            if (size > MaxSize)
            {
                return new T[size];
            }

            var s = FEMath.PowerOf2(size);
            return memories[s].AllocBuffer();
        }

        public void Free(T[] buffer)
        {
            // Arrays longer than 4096 or empty are simply dropped.
            if (buffer.Length > MaxSize || buffer.Length < MinSize)
            {
                return;
            }

            var s = FEMath.PowerOf2(buffer.Length);
            memories[s].FreeBuffer(buffer);
        }


        class DataBuffered
        {
            int m_size;
            int m_cur;
            int m_max;
            /// <summary>
            /// Used as a stack: m_cur counts stored arrays, which fill the first m_cur slots, and
            /// m_max caps how many are kept.
            /// </summary>
            T[][] m_datas;

            public DataBuffered()
            {
            }

            public DataBuffered(int size, int cur, int max)
            {
                m_size = size;
                m_cur = cur;
                m_max = max;
                m_datas = new T[max][];

                for (int i = 0; i < m_cur; i++)
                {
                    m_datas[i] = new T[size];
                }
            }

            public T[] AllocBuffer()
            {
                // The lock lets several threads share one class; an empty stack falls back to a
                // new array.
                lock (m_datas)
                {
                    if (m_cur > 0) return m_datas[--m_cur];
                }
                return new T[m_size];
            }

            public void FreeBuffer(T[] buffer)
            {
                if (buffer == null) return;

                // Only arrays of exactly this class's size are kept, and only while fewer than
                // m_max are stored; the rest are left to the garbage collector.
                if (buffer.Length == m_size)
                {
                    lock (m_datas)
                    {
                        if (m_cur < m_max)
                        {
                            m_datas[m_cur++] = buffer;
                        }
                    }
                }
            }
        }
    }

}

using System;
using System.IO;
using System.Text;

namespace Util
{
    /// <summary>
    /// Base of the binary streams: raw little-endian integers over a wrapped Stream, with a
    /// scratch buffer and the UTF-8 text encoding. Disposing it disposes the wrapped stream.
    /// </summary>
    public class IOStream : IDisposable
    {
        protected Stream m_os;
        protected byte[] m_scratch = new byte[8];
        protected Encoding m_encoding = new UTF8Encoding(false);

        public IOStream(Stream os)
        {
            m_os = os;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_os.Write(buffer, offset, count);
        }

        void WriteRaw(ulong value, int count)
        {
            for (int i = 0; i < count; ++i)
                m_scratch[i] = (byte)(value >> (i * 8));
            m_os.Write(m_scratch, 0, count);
        }

        ulong ReadRaw(int count)
        {
            int n = 0;
            while (n < count)
            {
                int r = m_os.Read(m_scratch, n, count - n);
                if (r <= 0)
                    throw new EndOfStreamException();
                n += r;
            }
            ulong value = 0;
            for (int i = 0; i < count; ++i)
                value |= (ulong)m_scratch[i] << (i * 8);
            return value;
        }

        public void WriteRawUInt16(ushort value) { WriteRaw(value, 2); }
        public void WriteRawUInt32(uint value) { WriteRaw(value, 4); }
        public void WriteRawUInt64(ulong value) { WriteRaw(value, 8); }
        public ushort ReadRawUInt16() { return (ushort)ReadRaw(2); }
        public uint ReadRawUInt32() { return (uint)ReadRaw(4); }
        public ulong ReadRawUInt64() { return ReadRaw(8); }

        public void Dispose()
        {
            m_os.Dispose();
        }
    }
}

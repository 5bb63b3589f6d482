/*
 * Value-type view of a slice of a byte array, holding a reference to the array with a start offset
 * and length exposed through IByteArrayBuffer.
 */
namespace Util
{
    public struct DataWrapper : IByteArrayBuffer
    {
        byte[] m_buffer;
        int m_offset;
        int m_count;

        public byte[] buffer { get { return m_buffer; } }
        public int offset { get { return m_offset; } }
        public int count { get { return m_count; } }

        public DataWrapper(byte[] buffer, int offset, int count)
        {
            m_buffer = buffer;
            m_offset = offset;
            m_count = count;
        }
    }
}

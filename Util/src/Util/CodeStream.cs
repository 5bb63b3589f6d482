using System.IO;

namespace Util
{
    /// <summary>
    /// The protocol stream: a RawStream whose wrapped buffer can be emptied and rewound, so one
    /// instance serves every message sent or received.
    /// </summary>
    public class CodeStream : RawStream
    {
        public CodeStream(Stream os)
            : base(os)
        {
        }

        public void SetLength(long value)
        {
            m_os.SetLength(value);
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return m_os.Seek(offset, origin);
        }
    }
}

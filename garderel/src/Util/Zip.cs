using System.IO;

namespace Util
{
    /// <summary>
    /// One shared 4 MiB buffer for inflated data. InflateNotSafe reads the stream to its end into
    /// the buffer and returns the length; anything past 4 MiB is cut off.
    /// </summary>
    public class Zip
    {
        public static byte[] dangers_4M = new byte[4 * 1024 * 1024];

        public static int InflateNotSafe(Stream stream)
        {
            int length = 0;
            int read;
            while ((read = stream.Read(dangers_4M, length, dangers_4M.Length - length)) > 0)
            {
                length += read;
            }
            return length;
        }
    }
}

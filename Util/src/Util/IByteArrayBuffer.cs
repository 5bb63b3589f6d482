/*
 * Exposes a read-only property that returns a byte array buffer.
 */
namespace Util
{
    public interface IByteArrayBuffer
    {
        byte[] buffer { get; }
    }
}

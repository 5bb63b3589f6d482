/*
 * Contract for types that write themselves to and read themselves from an IStream.
 */
namespace Util
{
    public interface ISerializable
    {
        void Write(IStream bs);
        void Read(IStream bs);
    }
}

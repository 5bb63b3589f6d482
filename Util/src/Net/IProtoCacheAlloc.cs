/*
 * Contract that allocates protocol objects by integer id and type, and frees them by id.
 */
namespace Net
{
    public interface IProtoCacheAlloc
    {
        object Alloc(int pId, System.Type type);

        void Free(int pId, object proto);
    }
}

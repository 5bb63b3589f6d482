/*
 * Generic allocator contracts, one for arrays by size and one for single objects, each with a
 * matching free.
 */
namespace Util
{
    public interface IArrayAlloc<T>
    {
        T[] _Alloc(int size);
        void _Free(T[] buffer);
    }

    public interface IAlloc<T>
    {
        T _Alloc();
        void _Free(T buffer);
    }
}

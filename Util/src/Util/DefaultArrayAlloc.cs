/*
 * Allocates a new array per request and ignores frees, leaving memory to the garbage collector.
 */
namespace Util
{
    class DefaultArrayAlloc<T> : IArrayAlloc<T>
    {
        public static readonly DefaultArrayAlloc<T> alloc = new DefaultArrayAlloc<T>();

        public T[] _Alloc(int size)
        {
            return new T[size];
        }

        public void _Free(T[] buffer)
        {
        }
    }
}

namespace Util
{
    /// <summary>
    /// Allocator with no pooling: every _Alloc returns a new object and _Free does nothing.
    /// </summary>
    class DefaultObjAlloc<T> : IAlloc<T> where T : new()
    {
        public static readonly DefaultObjAlloc<T> alloc = new DefaultObjAlloc<T>();

        public T _Alloc()
        {
            return new T();
        }

        public void _Free(T buffer)
        {
        }
    }
}

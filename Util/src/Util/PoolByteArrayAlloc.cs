/*
 * Provides a shared byte-array allocator: the static Alloc and Free go through the interface
 * implementation to one _ArrayAllocImpl pool built in the static constructor.
 */
namespace Util
{
    public sealed class PoolByteArrayAlloc : IArrayAlloc<byte>
    {
        static readonly _ArrayAllocImpl<byte> impl;
        public static readonly IArrayAlloc<byte> alloc;
        public static readonly byte[] Empty;

        static PoolByteArrayAlloc()
        {
            alloc = new PoolByteArrayAlloc();
            Empty = new byte[0];
            impl = new _ArrayAllocImpl<byte>();
        }

        public static byte[] Alloc(int size)
        {
            return alloc._Alloc(size);
        }

        public static void Free(byte[] buffer)
        {
            alloc._Free(buffer);
        }

        byte[] IArrayAlloc<byte>._Alloc(int size)
        {
            // Sizes of zero or below get the shared Empty array instead of pool storage; freeing
            // it later does nothing because the pool skips lengths under one.
            if (size > 0)
            {
                return impl.Alloc(size);
            }
            return Empty;
        }

        void IArrayAlloc<byte>._Free(byte[] buffer)
        {
            impl.Free(buffer);
        }
    }
}

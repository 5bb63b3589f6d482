/*
 * Plain value carriers: a method's signature types, and three raw byte buffers.
 */
using Mono.Cecil;

namespace VM
{
    public struct MethodTypes
    {
        public IType returnType;
        public IType[] args;
        public IType[] gargs;
    }
    public struct RawCode
    {
        public byte[] dll;
        public byte[] pdb;
        public byte[] mdb;
    }
}

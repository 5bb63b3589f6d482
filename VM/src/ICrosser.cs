/*
 * Declares interfaces for array element types, building system array types, resolving Cecil method
 * references in a caller's context, and a CuaInstance Create hook.
 */
namespace VM
{
    public interface IArrayType
    {
        IType GetElementType();
    }

    internal interface IArrayTypeMake
    {
        SysTypeSpecify GetSysTypeArray(ISysType sysType);
    }

    internal interface IContextMethodGet
    {
        IMethod GetMethod(Mono.Cecil.MethodReference methodRef, CuaMethod caller);
    }

    public interface ICrosserBridge
    {
        void Create(CuaInstance inst);
    }
}

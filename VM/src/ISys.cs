/*
 * Declares the VM's reflection model as interfaces. IType is the centre: it returns IField,
 * IMethod and IProperty arrays or single lookups, and each of those members points back to its
 * owning type through declareType. IMemberInfo is the common base, giving every member a name and
 * custom-attribute queries keyed by an IType. IFieldDirectVisit and ISysType are internal and add,
 * on top of the public view, StackObject-level field access, token-based method lookup, and
 * creation of base objects and delegates.
 */
using System;
using System.Collections.Generic;

namespace VM
{
    public interface IField : IMemberInfo
    {
        bool isStatic { get; }
        bool isPrivate { get; }
        bool isPublic { get; }
        IType fieldType { get; }
        IType declareType { get; }
        object GetValue(object self);
        void SetValue(object self, object value);
    }

    /// <summary>
    /// Internal counterpart to IField's GetValue/SetValue that reads and writes StackObject values
    /// instead of object.
    /// </summary>
    internal interface IFieldDirectVisit
    {
        StackObject __GetValue(object self);
        void __SetValue(object self, StackObject value);
    }

    public interface IMemberInfo
    {
        string name { get; }
        object[] GetCustomAttributes(IType type, bool inherit);
        bool IsDefined(IType type, bool inherit);
    }

    public interface IMethod : IMemberInfo
    {
        bool isStatic { get; }
        bool isPrivate { get; }
        bool isPublic { get; }
        IType declareType { get; }
        MethodTypes mtypes { get; }
        int paramscount { get; }
    }

    public interface IProperty:IMemberInfo
    {
        bool CanRead { get; }
        bool CanWrite { get; }
        IType propertyType { get; }
        IType declareType { get; }
        void SetValue(object self, object value);
        object GetValue(object self);
    }

    internal interface IRedirectTypeSpecify<T>
    {
        T Redirect(SysTypeSpecify specify);
    }

    internal interface ISysType : IType, IMemberInfo, IArrayType,IContextMethodGet
    {
        /// <summary>
        /// Takes the short and full names, the signature types, a virtual flag and a Cecil metadata
        /// token in one call.
        /// </summary>
        IMethod FindMethod(string name, string fullName, MethodTypes mtypes, bool virt, Mono.Cecil.MetadataToken token);
        object CreateBaseObj(CuaInstance cua, params object[] args);
        /// <summary>
        /// Takes the delegate's system Type, a target object and a SysMethod.
        /// </summary>
        Delegate CreateDelegate(Type deletype, object self, SysMethod method);
    }

    public interface IType : IMemberInfo
    {
        Env env { get; }
        string fullName { get; }
        Type type { get; }
        IList<IType> gargs { get; }
        bool IsEnum { get; }
        bool IsArray { get; }
        bool IsValueType { get; }
        bool IsClass { get; }
        bool IsInterface { get; }
        bool IsPrimitive { get; }
        bool IsInst(object obj);
        object InitObj();
        IType baseType { get; }
        bool IsSubclassOf(IType parent);
        bool IsAssignableFrom(IType child);
        /// <summary>
        /// Omitting flags passes Instance | Public, so under the BindingFlags convention only
        /// public instance members match, and static or non-public ones need explicit flags.
        /// GetField, GetProperties and GetProperty use the same default.
        /// </summary>
        IField[] GetFields(System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        IField GetField(string name, System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        IMethod[] GetMethods();
        IMethod GetMethod(string name);
        IMethod GetMethod(string name, IType[] args);
        IProperty[] GetProperties(System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        IProperty GetProperty(string name, System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
    }
}

using System;
using System.Reflection;

namespace VM
{
    class Redirections
    {
        /// <summary>
        /// Returns the argument unchanged, so whatever value the VM passes for the type handle is
        /// itself the type object returned.
        /// </summary>
        public static object GetTypeFromHandle(Env env, object self, object[] args, IType[] genArgs)
        {
            return args[0];
        }

        /// <summary>
        /// A CuaInstance answers with its stored VM type. Any other object is mapped from its host
        /// runtime type through env.GetType, so both kinds yield a VM type.
        /// </summary>
        public static object GetType(Env env, object self, object[] args, IType[] genArgs)
        {
            var cua = self as CuaInstance;
            if (cua != null)
                return cua.type;
            return env.GetType(self.GetType());
        }

        /// <summary>
        /// For the generic form with no arguments, the generic arguments are passed as the argument
        /// list, so args[0] in CreateInstance1 is the type parameter itself.
        /// </summary>
        public static object CreateInstanceT(Env env, object self, object[] args, IType[] genArgs)
        {
            return CreateInstance1(env, self, genArgs, genArgs);
        }
        /// <summary>
        /// For a CuaType, InitObj allocates the object first and its parameterless ".ctor" then
        /// runs on it, looked up and called with Helper.NullTypes. The order matters because the
        /// ctor receives the new instance as self. Any other type goes to
        /// Helper.ActivatorCreateInstance as an ISysType.
        /// </summary>
        public static object CreateInstance1(Env env, object self, object[] args, IType[] genArgs)
        {
            var cua = args[0] as CuaType;
            if (cua != null)
            {
                var instance = cua.InitObj();
                var ctor = cua.GetMethod(".ctor", Helper.NullTypes);
                env.Call(ctor, instance, Helper.NullTypes);
                return instance;
            }
            else
            {
                return Helper.ActivatorCreateInstance(args[0] as ISysType);
            }
        }

        /// <summary>
        /// Works like CreateInstance1, but args[1] holds the constructor arguments. For a CuaType,
        /// Helper.MakeParameters derives parameter types from those arguments so GetMethod can pick
        /// the matching ".ctor" overload.
        /// </summary>
        public static object CreateInstance2(Env env, object self, object[] args, IType[] genArgs)
        {
            var cua = args[0] as CuaType;
            var objs = args[1] as object[];
            if (cua != null)
            {
                var instance = cua.InitObj();
                var types = Helper.MakeParameters(env, objs);
                var ctor = cua.GetMethod(".ctor", types);
                env.Call(ctor, instance, objs);
                return instance;
            }
            else
            {
                return Helper.ActivatorCreateInstance(args[0] as ISysType, objs);
            }
        }

        /// <summary>
        /// The extension form member.IsDefined(attributeType[, inherit]) on a member wrapper; the
        /// inherit flag defaults to true, as in the extension.
        /// </summary>
        public static object IsDefined(Env env, object self, object[] args, IType[] genArgs)
        {
            // Worked case: with two arguments args.Length < 3 holds, so inherit is true and
            // args[2] is never read; with three arguments, args[2] decides.
            return (args[0] as IMemberInfo).IsDefined(args[1] as IType, args.Length < 3 || Convert.ToBoolean(args[2]));
        }

        /// <summary>
        /// Fills a new array from raw bytes. args[1] is either a byte[] or a CuaField whose
        /// definition's InitialValue supplies the bytes. Multi-byte elements are decoded with
        /// BitConverter in host byte order, one element per size bytes, so the array must hold at
        /// least data.Length / size elements. Returns null because the call has no result.
        /// </summary>
        public static object InitializeArray(Env env, object self, object[] args, IType[] genArgs)
        {
            var array = args[0];
            var data = args[1] as byte[];
            if (data == null)
                data = (args[1] as CuaField).definition.InitialValue;
            if (array is byte[])
            {
                var ar = array as byte[];
                for (int i = 0; i < data.Length; i++)
                    ar[i] = data[i];
            }
            else if (array is sbyte[])
            {
                // Each byte is reinterpreted, so a byte of 255 becomes -1.
                var ar = array as sbyte[];
                for (int i = 0; i < data.Length; i++)
                    ar[i] = (sbyte)data[i];
            }
            else if (array is short[])
            {
                var size = 2;
                var ar = array as short[];
                // Worked case: 6 bytes give 3 shorts, element i read from bytes 2i and 2i+1. An
                // odd trailing byte is dropped by the integer division.
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToInt16(data, i * size);
            }
            else if (array is ushort[])
            {
                var size = 2;
                var ar = array as ushort[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToUInt16(data, i * size);
            }
            else if (array is char[])
            {
                var size = 2;
                var ar = array as char[];
                // The count is the smaller of data.Length / 2 and the array length, so data beyond
                // the end of the array is skipped.
                for (int i = 0; i < Math.Min(data.Length / size, ar.Length); i++)
                    ar[i] = (char)BitConverter.ToUInt16(data, i * size);
            }
            else if (array is int[])
            {
                var size = 4;
                var ar = array as int[];
                // For example, 8 bytes fill ar[0] from bytes 0..3 and ar[1] from bytes 4..7.
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToInt32(data, i * size);
            }
            else if (array is uint[])
            {
                var size = 4;
                var ar = array as uint[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToUInt32(data, i * size);
            }
            else if (array is long[])
            {
                var size = 8;
                var ar = array as long[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToInt64(data, i * size);
            }
            else if (array is ulong[])
            {
                var size = 8;
                var ar = array as ulong[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToUInt64(data, i * size);
            }
            else if (array is float[])
            {
                var size = 4;
                var ar = array as float[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToSingle(data, i * size);
            }
            else if (array is double[])
            {
                var size = 8;
                var ar = array as double[];
                for (int i = 0; i < data.Length / size; i++)
                    ar[i] = BitConverter.ToDouble(data, i * size);
            }
            else if (array is bool[])
            {
                var ar = array as bool[];
                // Uses one byte per element; BitConverter.ToBoolean gives true for any nonzero
                // byte.
                for (int i = 0; i < data.Length; i++)
                    ar[i] = BitConverter.ToBoolean(data, i);
            }
            else
            {
                // Any other element type, such as an array of structs, stops here with the runtime
                // array type in the message.
                throw new NotImplementedException("array=" + array.GetType());
            }
            return null;
        }

        /// <summary>
        /// Fallback shared by the other dispatchers: the wrapper itself answers name, attribute,
        /// hashing, string and equality calls. GetType reports the wrapper's own runtime class
        /// mapped through env.GetType, not a framework reflection class.
        /// </summary>
        public static object MemberInfoReflection(Env env, IMemberInfo type, object[] args, MethodBase mdef)
        {
            switch (mdef.Name)
            {
                case "get_Name":
                    return type.name;
                case "GetCustomAttributes":
                    return type.GetCustomAttributes(args[0] as IType, Convert.ToBoolean(args[1]));
                case "IsDefined":
                    return type.IsDefined(args[0] as IType, Convert.ToBoolean(args[1]));
                case "GetHashCode":
                    return type.GetHashCode();
                case "GetType":
                    return env.GetType(type.GetType());
                case "ToString":
                    return type.ToString();
                case "Equals":
                    return type.Equals(args[0]);
                case "op_Equality":
                    // Both operands are typed object, so these compare references: two distinct
                    // wrapper objects are unequal even when they describe the same member.
                    return args[0] == args[1];
                case "op_Inequality":
                    return args[0] != args[1];
                default:
                    // The message joins the framework declaring type and method name, so an
                    // unhandled Type.GetInterfaces call arriving through TypeReflection reports
                    // Type:GetInterfaces.
                    throw new NotSupportedException("Reflection not support! " + mdef.DeclaringType.Name + ":" + mdef.Name);
            }
        }

        /// <summary>
        /// Answers System.Type calls on a VM type. Property reads arrive under their accessor
        /// names, such as get_IsEnum, because mdef is the called framework method.
        /// </summary>
        public static object TypeReflection(Env env, IType type, object[] args, MethodBase mdef)
        {
            switch (mdef.Name)
            {
                case "get_IsEnum":
                    return type.IsEnum;
                case "get_IsArray":
                    return type.IsArray;
                case "get_IsValueType":
                    return type.IsValueType;
                case "get_IsClass":
                    return type.IsClass;
                case "get_IsInterface":
                    return type.IsInterface;
                case "get_IsPrimitive":
                    return type.IsPrimitive;
                case "get_BaseType":
                    return type.baseType;
                case "GetElementType":
                    // Non-array types give null.
                    return type.IsArray ? ((IArrayType)type).GetElementType() : null;
                case "op_Equality":
                    return args[0] == args[1];
                case "GetField":
                    // When no flags are given, the default is Public | Instance | Static, the same
                    // default System.Type uses.
                    return type.GetField(args[0] as string,
                        args.Length > 1 ? (BindingFlags)args[1] : (BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static));
                case "GetFields":
                    return type.GetFields(
                        args.Length != 0 ? (BindingFlags)args[0] : (BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static));
                case "GetMethod":
                    // A single argument means a lookup by name alone. Otherwise args[1] must be
                    // the IType[] of parameter types.
                    if (args.Length == 1)
                    {
                        return type.GetMethod(args[0] as string);
                    }
                    else
                    {
                        return type.GetMethod(args[0] as string, args[1] as IType[]);
                    }
                case "GetMethods":
                    return type.GetMethods();
                case "GetProperty":
                    return type.GetProperty(args[0] as string,
                        args.Length > 1 ? (BindingFlags)args[1] : (BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static));
                case "GetProperties":
                    return type.GetProperties(
                        args.Length != 0 ? (BindingFlags)args[0] : (BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static));
                case "IsSubclassOf":
                    return type.IsSubclassOf(args[0] as IType);
                case "IsAssignableFrom":
                    return type.IsAssignableFrom(args[0] as IType);
                case "IsInstanceOfType":
                    // A null object is never an instance. A CuaInstance is tested by its VM type;
                    // a host object is tested by its runtime type against the host type behind
                    // this VM type.
                    if (args[0] == null)
                        return false;
                    var ins = args[0] as CuaInstance;
                    if (ins != null)
                    {
                        return type.IsAssignableFrom(ins.type);
                    }
                    return type.type.IsAssignableFrom(args[0].GetType());
                case "get_IsGenericType":
                    // Whether the type is generic is judged only from the stored generic
                    // arguments: a null or empty list means not generic.
                    return type.gargs != null && type.gargs.Count > 0;
                case "GetGenericArguments":
                    return type.gargs;
                case "GetTypeFromHandle":
                    return args[0];
                default:
                    return MemberInfoReflection(env, type, args, mdef);
            }
        }

        /// <summary>
        /// Answers FieldInfo calls on a VM field; args[0] is the target instance for GetValue and
        /// SetValue. SetValue returns null because the framework method has no result.
        /// </summary>
        public static object FieldReflection(Env env, IField field, object[] args, MethodBase mdef)
        {
            switch (mdef.Name)
            {
                case "get_IsStatic":
                    return field.isStatic;
                case "get_IsPrivate":
                    return field.isPrivate;
                case "get_IsPublic":
                    return field.isPublic;
                case "get_FieldType":
                    return field.fieldType;
                case "GetValue":
                    return field.GetValue(args[0]);
                case "SetValue":
                    field.SetValue(args[0], args[1]);
                    return null;
                default:
                    return MemberInfoReflection(env, field, args, mdef);
            }
        }

        /// <summary>
        /// Answers MethodBase calls; Invoke arrives with the target in args[0] and the argument
        /// array in args[1].
        /// </summary>
        public static object MethodReflection(Env env, IMethod method, object[] args, MethodBase mdef)
        {
            switch (mdef.Name)
            {
                case "get_IsStatic":
                    return method.isStatic;
                case "get_IsPrivate":
                    return method.isPrivate;
                case "get_IsPublic":
                    return method.isPublic;
                case "Invoke":
                    // A CuaMethod runs in the interpreter through env.Call. Any other method is
                    // cast to SysMethod and goes back through its own Invoke, which may redirect
                    // again.
                    var cuaMethod = method as CuaMethod;
                    if (cuaMethod != null)
                        return env.Call(method, args[0], args[1] as object[]);
                    return (method as SysMethod).Invoke(env, args[0], args[1] as object[]);
                default:
                    return MemberInfoReflection(env, method, args, mdef);
            }
        }

        /// <summary>
        /// Answers PropertyInfo calls, reading args[0] as the target and args[1] as the value to
        /// store.
        /// </summary>
        public static object PropertyReflection(Env env, IProperty property, object[] args, MethodBase mdef)
        {
            switch (mdef.Name)
            {
                case "get_CanRead":
                    return property.CanRead;
                case "get_CanWrite":
                    return property.CanWrite;
                case "get_PropertyType":
                    return property.propertyType;
                case "GetValue":
                    return property.GetValue(args[0]);
                case "SetValue":
                    property.SetValue(args[0], args[1]);
                    return null;
                default:
                    return MemberInfoReflection(env, property, args, mdef);
            }
        }
    }
}

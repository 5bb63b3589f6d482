/*
 * Wraps a reflected System.Type so the VM can treat a host type alongside its script types. Type
 * queries forward to reflection, fields and properties are wrapped afresh on each call, and
 * methods are resolved and cached. Method lookups from Cecil references, from name-and-argument
 * queries and from ISysType all end in the string-based Find. That Find checks the m_methods
 * cache, then searches reflection, then goes through the MethodBase Find, which creates or reuses
 * a SysMethod. Argument types are compared after Helper.ScriptSide maps them, and array types also
 * carry an element type resolved at construction.
 */
using Mono.Cecil;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VM
{
    class SysType
        : ISysType
        , IArrayType
        , IContextMethodGet
    {
        Env m_env;
        Type m_def;
        string m_name;
        string m_fullName;
        /// <summary>
        /// Resolved in the constructor for array types; for any other type it is whatever the
        /// caller passed, null by default.
        /// </summary>
        IType m_elementType;

        public Env env
        {
            get { return m_env; }
        }

        public Type type
        {
            get { return m_def; }
        }

        public IList<IType> gargs
        {
            get;
            private set;
        }

        public string name
        {
            get { return m_name;  }
        }

        public string fullName
        {
            get { return m_fullName; }
        }

        public bool IsEnum
        {
            get { return m_def.IsEnum; }
        }

        public bool IsArray
        {
            get { return m_def.IsArray; }
        }

        public bool IsValueType
        {
            get { return m_def.IsValueType; }
        }

        public bool IsClass
        {
            get { return m_def.IsClass; }
        }

        public bool IsInterface
        {
            get { return m_def.IsInterface; }
        }

        public bool IsPrimitive
        {
            get { return m_def.IsPrimitive; }
        }

        /// <summary>
        /// Resolved through env on every read rather than stored.
        /// </summary>
        public IType baseType
        {
            get { return env.GetType(m_def.BaseType); }
        }

        public IType GetElementType()
        {
            return m_elementType;
        }

        /// <summary>
        /// Takes the first public, non-generic method with this name in reflection order and
        /// ignores parameters, so overloads are not told apart; the base type's wrapper is asked
        /// only when no method matches here.
        /// </summary>
        public IMethod GetMethod(string name)
        {
            MethodInfo[] ms = m_def.GetMethods();
            for (int i = 0; i < ms.Length; ++i)
            {
                MethodInfo m = ms[i];
                if (m.Name == name && m.IsGenericMethodDefinition == false && m.ContainsGenericParameters == false)
                {
                    return Find(m, Helper.NullTypes, MetadataToken.Zero);
                }
            }

            if (m_def.BaseType != null)
            {
                ISysType sysBaseType = env.GetType(m_def.BaseType) as ISysType;
                return sysBaseType.GetMethod(name);
            }

            return null;
        }

        /// <summary>
        /// Leaves returnType null, so ordinary methods match on name and parameter types alone; a
        /// constructor needs returnType to be env.voidType (see ArgTypesMatch).
        /// </summary>
        public IMethod GetMethod(string name, IType[] args)
        {
            return Find(
                 name,
                 string.Empty,
                 new MethodTypes
                 {
                     returnType = null,
                     args = args,
                     gargs = Helper.NullTypes
                 },
                 false, MetadataToken.Zero);
        }

        public IMethod[] GetMethods()
        {
            return Helper.NullMethods;
        }

        /// <summary>
        /// A missing name gives null, as reflection does.
        /// </summary>
        public IField GetField(string name, BindingFlags flags)
        {
            FieldInfo f = m_def.GetField(name, flags);
            return f == null ? null : new SysField(env, f);
        }

        /// <summary>
        /// Every call wraps each reflected field in a new SysField; unlike methods, nothing is
        /// cached.
        /// </summary>
        public IField[] GetFields(BindingFlags flags)
        {
            FieldInfo[] fs = m_def.GetFields(flags);
            IField[] flds = new IField[fs.Length];
            for (int i = 0; i < fs.Length; ++i)
            {
                flds[i] = new SysField(env, fs[i]);
            }
            return flds;
        }

        public IProperty GetProperty(string name, BindingFlags flags)
        {
            PropertyInfo p = m_def.GetProperty(name, flags);
            return p == null ? null : new SysProperty(env, p);
        }

        public IProperty[] GetProperties(BindingFlags flags)
        {
            PropertyInfo[] ps = m_def.GetProperties(flags);
            List<IProperty> lst = new List<IProperty>();
            for (int i = 0; i < ps.Length; ++i)
            {
                lst.Add(new SysProperty(env, ps[i]));
            }
            return lst.ToArray();
        }

        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            return m_def.GetCustomAttributes(type.type, inherit);
        }

        public bool IsDefined(IType type, bool inherit)
        {
            return m_def.IsDefined(type.type, inherit);
        }

        public bool IsSubclassOf(IType parent)
        {
            return m_def.IsSubclassOf(parent.type);
        }

        /// <summary>
        /// A CuaType child is checked by its own ValidCast against this type, and any other child
        /// falls back to reflection on its type.
        /// </summary>
        public bool IsAssignableFrom(IType child)
        {
            CuaType childCua = child as CuaType;
            if (childCua != null)
            {
                return childCua.ValidCast(this);
            }

            return m_def.IsAssignableFrom(child.type);
        }

        public override string ToString()
        {
            return fullName;
        }

        /// <summary>
        /// Method wrappers, each paired with the metadata token it is registered under; both Find
        /// overloads search the list linearly, and entries are never removed.
        /// </summary>
        List<KeyValuePair<MetadataToken, SysMethod>> m_methods = new List<KeyValuePair<MetadataToken, SysMethod>>();

        /// <summary>
        /// For an array type with no element type given, the element type comes from env; for
        /// example, for int[] it is env.GetType(typeof(int)).
        /// </summary>
        public SysType(Env env, Type type, IList<IType> gargs, IType elementType = null)
        {
            m_env = env;
            m_def = type;

            this.gargs = gargs;

            m_name = type.Name;
            m_fullName = type.FullName;

            if (type.IsArray)
            {
                if (elementType == null)
                {
                    elementType = env.GetType(type.GetElementType());
                }
            }

            m_elementType = elementType;
        }

        static bool ArgTypesMatch(IList<IType> mparams, IList<IType> rargs)
        {
            if (mparams.Count == rargs.Count)
            {
                for (int i = 0; i < rargs.Count; ++i)
                {
                    if (mparams[i].type != rargs[i].type)
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Ref and out parameters are compared by their element type, and both sides go through
        /// Helper.ScriptSide, so a parameter matches when the mapped types are equal; the counts
        /// must be equal as well.
        /// </summary>
        bool ArgTypesMatch(MethodBase m, IList<IType> rargs)
        {
            ParameterInfo[] mparams = m.GetParameters();
            if (mparams.Length == rargs.Count)
            {
                for (int i = 0; i < rargs.Count; ++i)
                {
                    var t = mparams[i].ParameterType;
                    if (t.IsByRef)
                    {
                        t = t.GetElementType();
                    }
                    if (Helper.ScriptSide(t) != Helper.ScriptSide(rargs[i].type))
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A constructor matches only when the query's returnType is env.voidType. For other
        /// methods a null returnType skips the return check; otherwise the mapped return types must
        /// be equal.
        /// </summary>
        bool ArgTypesMatch(MethodBase m, MethodTypes mtypes)
        {
            if (m.IsConstructor)
            {
                if (mtypes.returnType != env.voidType)
                    return false;
            }
            else
            {
                if (mtypes.returnType != null && Helper.ScriptSide((m as MethodInfo).ReturnType) != Helper.ScriptSide(mtypes.returnType.type))
                    return false;
            }

            return ArgTypesMatch(m, mtypes.args);
        }

        /// <summary>
        /// Reuses the cached wrapper for the same reflected method and generic arguments (script
        /// types all close a host generic method over CuaInstance); an earlier entry with a zero
        /// token gets the later nonzero token, and a nonzero token is never replaced.
        /// </summary>
        SysMethod Find(MethodBase m, IType[] gargs, MetadataToken token)
        {
            // Example: a method first reached through GetMethod(name) is stored with a zero token;
            // a later FindMethod for it with RID 7 finds the same entry here and rewrites its key,
            // without creating a second SysMethod.
            int index = m_methods.FindIndex(it => it.Value.def == m && Helper.ArgTypesMatch(it.Value.mtypes.gargs, gargs));
            if (index >= 0)
            {
                var v = m_methods[index];
                if (token.RID > 0 && v.Key.RID == 0)
                {
                    m_methods[index] = new KeyValuePair<MetadataToken, SysMethod>(token, v.Value);
                }
                return v.Value;
            }
            else
            {
                SysMethod s = new SysMethod(this, m, Args(m, gargs));
                m_methods.Add(new KeyValuePair<MetadataToken, SysMethod>(token, s));
                return s;
            }
        }

        IMethod Find(string name, string fullName, MethodTypes mtypes, bool virt, MetadataToken token)
        {
            // The cache is checked first, by name or fullName plus generic and parameter types;
            // return type is not compared here, so the first cached entry with matching arguments
            // wins.
            for (int k = 0; k < m_methods.Count; ++k)
            {
                var m = m_methods[k];
                if ((m.Value.name == name || m.Value.name == fullName)
                    && Helper.ArgTypesMatch(m.Value.mtypes.gargs, mtypes.gargs)
                    && Helper.ArgTypesMatch(m.Value.mtypes.args, mtypes.args))
                {
                    return m.Value;
                }
            }

            BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            // With generic arguments, only open generic definitions of the same arity and
            // parameter count are tried, each closed over the ScriptSide-mapped arguments before
            // the full signature check; constructors are not searched on this path.
            if (mtypes.gargs.Length > 0)
            {
                MethodInfo[] ms = m_def.GetMethods(flags);
                for (int i = 0; i < ms.Length; ++i)
                {
                    MethodInfo m = ms[i];

                    if ((m.Name == name || m.Name == fullName) 
                        && m.GetParameters().Length == mtypes.args.Length
                        && m.IsGenericMethodDefinition && m.ContainsGenericParameters && m.GetGenericArguments().Length == mtypes.gargs.Length)
                    {
                        m = m.MakeGenericMethod(Array.ConvertAll(mtypes.gargs, it => Helper.ScriptSide(it.type)));
                        if (ArgTypesMatch(m, mtypes))
                        {
                            return Find(m, mtypes.gargs, token);
                        }
                    }
                }
            }
            else
            {
                MethodBase[] ms;
                // Constructor names select the constructor list; with Static in the flags,
                // GetConstructors also returns the type initializer, whose Name is .cctor.
                if (name == ".ctor" || name == ".cctor")
                {
                    ms = m_def.GetConstructors(flags);
                }
                else
                {
                    ms = m_def.GetMethods(flags);
                }
                // The first candidate in reflection order that passes ArgTypesMatch is wrapped and
                // cached; candidates are not ranked for a better match.
                for (int i = 0; i < ms.Length; ++i)
                {
                    MethodBase m = ms[i];

                    if ((m.Name == name || m.Name == fullName) && m.GetParameters().Length == mtypes.args.Length && m.IsGenericMethodDefinition == false && m.ContainsGenericParameters == false)
                    {
                        if (ArgTypesMatch(m, mtypes))
                        {
                            return Find(m, mtypes.gargs, token);
                        }
                    }
                }
            }

            return null;
        }

        public IMethod GetMethod(MethodReference methodRef, CuaMethod caller)
        {
            // env builds the return, parameter and generic types from the Cecil reference in the
            // caller's context; the zero token leaves the entry's token to be filled in by a later
            // FindMethod.
            MethodTypes mtypes = env.GetMethodTypes(methodRef, this, caller);
            return Find(methodRef.Name, string.Empty, mtypes, false, MetadataToken.Zero);
        }

        IMethod ISysType.FindMethod(string name, string fullName, MethodTypes mtypes, bool virt, MetadataToken token)
        {
            return Find(name, fullName, mtypes, virt, token);
        }

        /// <summary>
        /// Describes a reflected method in VM types: a constructor reports env.voidType as its
        /// return type, each parameter goes through env.GetType, and a parameterless method keeps
        /// Helper.NullTypes rather than a new empty array.
        /// </summary>
        MethodTypes Args(MethodBase m, IType[] gargs)
        {
            MethodTypes mtypes = default(MethodTypes);
            mtypes.returnType = m.IsConstructor ? env.voidType : env.GetType((m as MethodInfo).ReturnType);
            mtypes.args = Helper.NullTypes;
            mtypes.gargs = gargs;

            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length > 0)
            {
                mtypes.args = new IType[ps.Length];
                for (int j = 0; j < ps.Length; j++)
                {
                    mtypes.args[j] = env.GetType(ps[j].ParameterType);
                }
            }

            return mtypes;
        }

        /// <summary>
        /// The choice depends on the script instance's own type. A script value type gets
        /// Helper.NullObj and no host object, an abstract host base is produced by Env.Cross, and
        /// any other host base is created with args passed to its constructor.
        /// </summary>
        public object CreateBaseObj(CuaInstance cua, params object[] args)
        {
            if (cua.type.IsValueType)
            {
                return Helper.NullObj;
            }
            else if (m_def.IsAbstract)
            {
                return Env.Cross(cua, m_def);
            }
            return Helper.ActivatorCreateInstance(m_def, args);
        }

        /// <summary>
        /// Creates an instance with no constructor arguments.
        /// </summary>
        public object InitObj()
        {
            return Helper.ActivatorCreateInstance(m_def);
        }

        public bool IsInst(object obj)
        {
            // A script object is checked by its script type, which knows its host base and
            // interfaces.
            var cua = obj as CuaInstance;
            // typeof(object) is left to the reflection check, which accepts any non-null object; a
            // null obj fails both IsInstanceOfType calls and gives false.
            if (cua != null && m_def != typeof(object))
                return IsAssignableFrom(cua.type);
            // Scripts hold reflection objects as wrappers (Helper.ScriptSide): an IType is a Type.
            return m_def.IsInstanceOfType(obj) || Helper.ScriptSide(m_def).IsInstanceOfType(obj);
        }

        /// <summary>
        /// Binds the wrapper's reflected MethodInfo to self for the delegate type deletype.
        /// </summary>
        public Delegate CreateDelegate(Type deletype, object self, SysMethod method)
        {
            return Delegate.CreateDelegate(deletype, self, method.def as MethodInfo);
        }
    }
}

/*
 * Pairs a wrapped host type with its own generic arguments, full name and element type, and passes
 * every other question to that wrapped type. Members found there are given to their Redirect
 * method with this wrapper, so callers get method, field and property wrappers bound to the
 * specific type. A single-member lookup yields null when the member is missing or cannot be
 * redirected. Array forms are built through IArrayTypeMake and cached on the element wrapper.
 * Default instances are wrapped in a CuaInstance that carries this type.
 */
using Mono.Cecil;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VM
{
    /// <summary>
    /// Wraps a host type together with specific generic arguments or an array element type; lookups
    /// go to the wrapped type and results are redirected to this wrapper.
    /// </summary>
    class SysTypeSpecify
        : ISysType
        , IArrayType
        , IContextMethodGet
        , IArrayTypeMake
    {
        public Env env
        {
            // The environment and the reflected Type both come from the wrapped type; m_gargs does
            // not change them.
            get { return m_clrType.env; }
        }

        public Type type
        {
            get { return m_clrType.type; }
        }

        public IList<IType> gargs
        {
            get { return m_gargs; }
        }

        public string name
        {
            // The short name is the wrapped type's, while fullName is built in the constructor
            // from the generic arguments or the element type.
            get { return m_clrType.name; }
        }

        public string fullName
        {
            get { return m_fullName; }
        }

        public bool IsEnum
        {
            get { return m_clrType.IsEnum; }
        }

        public bool IsArray
        {
            get { return m_clrType.IsArray; }
        }

        public bool IsValueType
        {
            get { return m_clrType.IsValueType; }
        }

        public bool IsClass
        {
            get { return m_clrType.IsClass; }
        }

        public bool IsInterface
        {
            get { return m_clrType.IsInterface; }
        }

        /// <summary>
        /// Always false, even when the wrapped type is primitive.
        /// </summary>
        public bool IsPrimitive
        {
            get { return false; }
        }

        public IType baseType
        {
            // The base type is the wrapped type's own, with no redirection to these generic
            // arguments.
            get { return m_clrType.baseType; }
        }

        public IType GetElementType()
        {
            return m_elementType;
        }

        public IMethod GetMethod(string name)
        {
            // A null result from the wrapped type, or one that cannot be redirected, gives null;
            // otherwise Redirect binds the member to this wrapper.
            IRedirectTypeSpecify<SysMethod> m = ((IType)m_clrType).GetMethod(name) as IRedirectTypeSpecify<SysMethod>;
            if (m != null)
                return m.Redirect(this);
            return null;
        }

        public IMethod GetMethod(string name, IType[] args)
        {
            IRedirectTypeSpecify<SysMethod> m = ((IType)m_clrType).GetMethod(name, args) as IRedirectTypeSpecify<SysMethod>;
            if (m != null)
                return m.Redirect(this);
            return null;
        }

        public IMethod[] GetMethods()
        {
            // Like SysType, this offers no method list.
            return Helper.NullMethods;
        }

        public IField GetField(string name, BindingFlags flags)
        {
            IRedirectTypeSpecify<SysField> f = ((IType)m_clrType).GetField(name, flags) as IRedirectTypeSpecify<SysField>;
            if (f != null)
                return f.Redirect(this);
            return null;
        }

        /// <summary>
        /// Each field from the wrapped type must support redirection; one that does not makes the
        /// cast yield null and Redirect throws.
        /// </summary>
        public IField[] GetFields(BindingFlags flags)
        {
            // The array from the wrapped type is rewritten in place with redirected fields;
            // SysType builds a fresh array on each call.
            IField[] fs = ((IType)m_clrType).GetFields(flags);
            for (int i = 0; i < fs.Length; ++i)
            {
                IRedirectTypeSpecify<SysField> f = fs[i] as IRedirectTypeSpecify<SysField>;
                fs[i] = f.Redirect(this);
            }
            return fs;
        }

        public IProperty GetProperty(string name, BindingFlags flags)
        {
            IRedirectTypeSpecify<SysProperty> p = ((IType)m_clrType).GetProperty(name, flags) as IRedirectTypeSpecify<SysProperty>;
            if (p != null)
                return p.Redirect(this);
            return null;
        }

        public IProperty[] GetProperties(BindingFlags flags)
        {
            // Same in-place rewrite as GetFields. Any property that cannot be redirected makes the
            // cast give null, and Redirect then throws.
            IProperty[] ps = ((IType)m_clrType).GetProperties(flags);
            for (int i = 0; i < ps.Length; ++i)
            {
                IRedirectTypeSpecify<SysProperty> p = ps[i] as IRedirectTypeSpecify<SysProperty>;
                ps[i] = p.Redirect(this);
            }
            return ps;
        }

        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            // Attribute, subclass and assignability checks all go to the wrapped type, so this
            // wrapper's generic arguments play no part in them.
            return m_clrType.GetCustomAttributes(type, inherit);
        }

        public bool IsDefined(IType type, bool inherit)
        {
            return m_clrType.IsDefined(type, inherit);
        }

        public bool IsSubclassOf(IType parent)
        {
            return m_clrType.IsSubclassOf(parent);
        }

        public bool IsAssignableFrom(IType child)
        {
            return m_clrType.IsAssignableFrom(child);
        }

        public override string ToString()
        {
            return fullName;
        }

        public SysTypeSpecify(ISysType sysType, IList<IType> gargs, IType elementType = null)
        {
            // The fields are set before fullName is built because the naming code below reads
            // IsArray and env through m_clrType.
            m_clrType = sysType;
            m_gargs = gargs;
            m_elementType = elementType;

            // Array names come from the element type, so elementType must be non-null whenever the
            // wrapped type is an array.
            if (IsArray)
            {
                m_fullName = elementType.fullName + "[]";
            }
            else
            {
                SysType type = sysType as SysType;
                if (type != null)
                {
                    // The name is built from the open generic definition; GetGenericTypeDefinition
                    // throws if the wrapped Type is not generic.
                    m_fullName = env.GetTypeName(type.type.GetGenericTypeDefinition().FullName, gargs);
                }
                else
                {
                    // A wrapper that is not a SysType, such as another SysTypeSpecify, gives its
                    // fullName as the base for the generic name.
                    m_fullName = env.GetTypeName(sysType.fullName, gargs);
                }
            }
        }

        public IMethod GetMethod(MethodReference methodRef, CuaMethod caller)
        {
            IRedirectTypeSpecify<SysMethod> m = ((IContextMethodGet)m_clrType).GetMethod(methodRef, caller) as IRedirectTypeSpecify<SysMethod>;
            if (m != null)
                return m.Redirect(this);
            return null;
        }

        IMethod ISysType.FindMethod(string name, string fullName, MethodTypes mtypes, bool virt, MetadataToken token)
        {
            // Same redirect pattern as GetMethod, for ISysType callers that pass a full signature
            // and a token.
            IRedirectTypeSpecify<SysMethod> m = m_clrType.FindMethod(name, fullName, mtypes, virt, token) as IRedirectTypeSpecify<SysMethod>;
            if (m != null)
                return m.Redirect(this);
            return null;
        }

        public object CreateBaseObj(CuaInstance cua, params object[] args)
        {
            // Passed on unchanged, so the host base object is built from the wrapped type.
            return m_clrType.CreateBaseObj(cua, args);
        }

        /// <summary>
        /// Wraps the host default value so the instance carries this specific type.
        /// </summary>
        public object InitObj()
        {
            return new CuaInstance(this, m_clrType.InitObj());
        }

        public bool IsInst(object obj)
        {
            // Instance checks use the wrapped type only.
            return m_clrType.IsInst(obj);
        }

        public Delegate CreateDelegate(Type deletype, object self, SysMethod method)
        {
            return m_clrType.CreateDelegate(deletype, self, method);
        }

        /// <summary>
        /// Built once and cached: it wraps sysType, the host array type, and the array type's
        /// element type is this wrapper.
        /// </summary>
        SysTypeSpecify IArrayTypeMake.GetSysTypeArray(ISysType sysType)
        {
            if (m_sysTypeArray == null)
            {
                m_sysTypeArray = new SysTypeSpecify(sysType, Helper.NullTypes, this);
            }

            return m_sysTypeArray;
        }

        /// <summary>
        /// Null until the first GetSysTypeArray call; after that, the sysType passed on later calls
        /// has no effect.
        /// </summary>
        SysTypeSpecify m_sysTypeArray;

        /// <summary>
        /// Every lookup and flag passes through this wrapped type.
        /// </summary>
        ISysType m_clrType;
        string m_fullName;
        IType m_elementType;
        /// <summary>
        /// Read only by the gargs property; the name is built from the constructor argument.
        /// </summary>
        IList<IType> m_gargs;
    }
}

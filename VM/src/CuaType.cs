/*
 * Builds the runtime model of a script class, or of a generic instantiation of one, from its Cecil
 * TypeDefinition. Init must be called after construction. It resolves the base chain and the
 * nearest system base type, lays out field indices, then loads interfaces, non-generic methods and
 * properties. Fields are numbered across the whole script class chain, base classes first:
 * instance fields from 0 and static fields from STATIC_IDX. This lets CuaInstance and this type's
 * indexer reach any field value by direct index. Method lookup tries the metadata token, then name
 * and argument types, and creates and caches generic method instances on demand. Static field
 * values live in this type's own table, reached through a static instance made on first access.
 */
namespace VM
{
    using Mono.Cecil;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    class CuaType : IType, IMemberInfo, IArrayTypeMake, IContextMethodGet
    {
        private List<IType> m_interfaces = new List<IType>();
        private Mono.Cecil.TypeDefinition m_def;
        /// <summary>
        /// Entries are keyed by metadata token. Generic instances created later are stored under
        /// MetadataToken.Zero, so only the signature search in FindMethod can find them.
        /// </summary>
        private List<KeyValuePair<MetadataToken, CuaMethod>> m_methods = new List<KeyValuePair<MetadataToken, CuaMethod>>();
        private List<IField> m_fields = new List<IField>();//这个时候要保证字段序号从小至大的顺序，并且基类在前
        private List<IProperty> m_properties= new List<IProperty>();
        private string m_fullName;
        /// <summary>
        /// The first non-script type in the base chain. It stays null when the base is absent, an
        /// enum or object.
        /// </summary>
        private ISysType m_sysBaseType;
        private IType m_baseType;

        //所有实例字段的地址为0 - 0xFFFF
        //所有静态字段都不小于0x10000，这样能帮助实现按序号O(1)查询字段值
        public const int STATIC_IDX = 0x10000;
        /// <summary>
        /// One slot per static field, at position idx - STATIC_IDX. Static fields of base script
        /// classes are included and come first.
        /// </summary>
        List<CuaFieldValue> m_staticFieldValues = new List<CuaFieldValue>();

        public CuaInstance staticInstance
        {
            get
            {
                // The instance is stored before the static constructor runs. Static field access
                // inside the constructor therefore finds it instead of starting the construction
                // again.
                if (m_staticInstance == null)
                {
                    m_staticInstance = new CuaInstance(this);
                    // This lookup is non-virtual, so only this type's own .cctor runs, not a base
                    // class's.
                    var ctor = GetMethod(".cctor", Helper.NullTypes);
                    if (ctor != null)
                        env.Call(ctor, null, null);
                }
                return m_staticInstance;
            }
        }
        CuaInstance m_staticInstance = null;

        public CuaType(Env env, Mono.Cecil.TypeDefinition def)
        {
            this.env = env;
            m_def = def;
            this.m_fullName = def.FullName;
        }

        /// <summary>
        /// m_fullName stays unset here, so fullName builds it from the definition name and the
        /// generic arguments on first read.
        /// </summary>
        public CuaType(Env env, GenericInstanceType git, IList<IType> gps)
        {
            this.env = env;
            m_def = env.RetriveDefinition(git);
            this.gargs = gps;
        }

        public override string ToString()
        {
            return fullName;
        }

        public void Init()
        {
            var bt = def.BaseType != null ? env.GetType(def.BaseType, gargs) : null;
            // The base chain is walked past every script class to the first other type. For
            // example, script C : script B : system class S gives baseType B and sysBaseType S. An
            // enum or object base leaves baseType null.
            if (bt != null && !bt.IsEnum && bt != env.objectType)
            {
                m_baseType = bt;
                bt = this.baseType;
                while (bt != null)
                {
                    if (bt is CuaType ctype)
                    {
                        bt = ctype.baseType;
                    }
                    else
                    {
                        m_sysBaseType = bt as ISysType;
                        break;
                    }
                }
            }
            else
                m_baseType = null;


            //缓存字段顺序
            InitFieldIdx();

            //加载接口列表
            for (int i = 0; i < m_def.Interfaces.Count; i++)
            {
                var it = env.GetType(m_def.Interfaces[i].InterfaceType, gargs);
                m_interfaces.Add(it);
            }

            //加载所有非泛型方法
            for (int i = 0; i < m_def.Methods.Count; i++)
            {
                var mdef = m_def.Methods[i];
                if (!mdef.HasGenericParameters)
                {
                    var mtyps = env.GetMethodTypes(mdef, this);
                    m_methods.Add(new KeyValuePair<MetadataToken, CuaMethod>(mdef.MetadataToken, new CuaMethod(this, mdef, mtyps)));
                }
            }

            //加载属性
            for (int i = 0; i < m_def.Properties.Count; i++)
            {
                var pdef = m_def.Properties[i];
                m_properties.Add(new CuaProperty(env, this, pdef));
            }
        }

        void InitFieldIdx()
        {
            // Classes are collected from this type down the script base chain, then walked from
            // the root script class, so base fields get the lower indices. For example, base A has
            // instance a and static s, and derived B has instance b and static t. This gives a=0,
            // b=1, s=0x10000, t=0x10001.
            List<CuaType> classes = new List<CuaType>();
            CuaType t = this;
            while (t != null)
            {
                classes.Add(t);
                t = t.baseType as CuaType;
            }

            int staticidx = 0;
            int localidx = 0;
            for (int ci = classes.Count - 1; ci >= 0; ci--)
            {
                t = classes[ci];
                var ps = t.m_def.Properties;
                for (int i = 0; i < t.m_def.Fields.Count; i++)
                {
                    var fdef = t.m_def.Fields[i];
                    int idx = fdef.IsStatic ? STATIC_IDX + staticidx++ : localidx++;
                    // Every entry is created with this as its instance type, including fields
                    // inherited from a base class.
                    m_fields.Add(new CuaField(this, t, fdef, idx));
                }
            }

            // Static slots are appended in m_fields order, which is the order staticidx numbered
            // them, so each slot sits at idx - STATIC_IDX.
            for (int i = 0; i < m_fields.Count; i++)
            {
                var f = (CuaField)m_fields[i];
                if (f.isStatic)
                {
                    m_staticFieldValues.Add(f.InitField());
                }
            }
        }

        internal CuaFieldValue[] InstanceFields()
        {
            // The array length is the instance field count. Instance indices run 0..n-1 without
            // gaps, so each field lands in its own slot.
            var ifv = new CuaFieldValue[m_fields.Count - m_staticFieldValues.Count];
            for (int i = 0; i < m_fields.Count; i++)
            {
                var f = (CuaField)m_fields[i];
                if (f.idx < STATIC_IDX)
                {
                    ifv[f.idx] = f.InitField();
                }
            }
            return ifv;
        }

        internal StackObject this[int idx]
        {
            get
            {
                return m_staticFieldValues[idx - STATIC_IDX].v;
            }
            set
            {
                // The element is read, changed and stored back, because a List indexer returns a
                // copy when the element is a value type.
                var cfv = m_staticFieldValues[idx - STATIC_IDX];
                cfv.v = value;
                m_staticFieldValues[idx - STATIC_IDX] = cfv;
            }
        }

        /// <summary>
        /// Searches in three stages. First it looks at loaded methods, by simple or full name, with
        /// matching generic and argument types. Next, when generic arguments are given, it
        /// instantiates a matching generic definition and caches it. Last, when virt is set, it
        /// recurses into the script base class. It returns null if none of these match.
        /// </summary>
        internal CuaMethod FindMethod(string name, string fullName, MethodTypes mtypes, bool virt)
        {
            for (int i = 0; i < m_methods.Count; i++)
            {
                var m = m_methods[i].Value;
                if ((m.name == name || m.name == fullName) && Helper.ArgTypesMatch(m.mtypes.gargs, mtypes.gargs) && Helper.ArgTypesMatch(m.mtypes.args, mtypes.args))
                {
                    return m;
                }
            }

            // Example: a request for M<int>(int), where M<T>(T) is defined, misses the first loop.
            // Here T resolves to int, so [int] matches, and a new CuaMethod is cached, which the
            // first loop finds on later calls.
            if (mtypes.gargs.Length > 0)
            {
                for (int i = 0; i < m_def.Methods.Count; i++)
                {
                    var mdef = m_def.Methods[i];
                    if (mdef.Parameters.Count == mtypes.args.Length && mdef.HasGenericParameters && mdef.GenericParameters.Count == mtypes.gargs.Length && (mdef.Name == name || mdef.Name == fullName))
                    {
                        var permtyps = new IType[mdef.Parameters.Count];
                        for (int j = 0; j < mdef.Parameters.Count; j++)
                        {
                            var ptype = mdef.Parameters[j].ParameterType;
                            permtyps[j] = env.GetType(ptype, gargs, mtypes.gargs);
                        }

                        if (Helper.ArgTypesMatch(permtyps, mtypes.args))
                        {
                            var m = new CuaMethod(this, mdef, mtypes);
                            m_methods.Add(new KeyValuePair<MetadataToken, CuaMethod>(MetadataToken.Zero, m));
                            return m;
                        }
                    }
                }
            }

            if (virt && baseType is CuaType)
            {
                return (baseType as CuaType).FindMethod(name, fullName, mtypes, virt);
            }
            return null;
        }

        public IMethod GetMethod(string name, IType[] args)
        {
            // Non-virtual and without generic arguments, so only this type's own methods are
            // searched.
            return FindMethod(name, string.Empty, new MethodTypes() { returnType = null, args = args, gargs = Helper.NullTypes },false);
        }

        public IMethod GetMethod(Mono.Cecil.MethodReference methodRef, CuaMethod caller = null)
        {
            // RID 0 means the reference carries no usable token, so the token lookup is skipped.
            MetadataToken token = methodRef.MetadataToken;
            if (token.RID != 0)
            {
                var idx = m_methods.FindIndex(it => it.Key == token);
                if (idx >= 0)
                    return m_methods[idx].Value;
            }

            //缓存没找到首先看看是否已经解析过了，这里重点判断是否参数类型列表都匹配，如果匹配就认为已经解析过了
            //原因是对于泛型方法后面才会把泛型参数类型给定义好，所以不能简单的仅比较参数列表就判为一致，不然不同的泛型参数策略会被认为是相同
            var mtypes = env.GetMethodTypes(methodRef, this, caller);
            // A search by name and resolved types catches methods already built for the same
            // generic arguments, which a token lookup cannot find.
            CuaMethod m = FindMethod(methodRef.Name, string.Empty, mtypes,false);
            if (m != null)
                return m;

            //还是没找到就解析泛型方法参数
            if (methodRef.IsGenericInstance)
            {
                // Reached only when both searches fail. The instance is built from the reference
                // itself. A non-generic miss returns null.
                m = new CuaMethod(this, methodRef as GenericInstanceMethod, mtypes);
                //没法做唯一性判断，所以无法赋值可用于直接查找的key，只能等解析完了记下来 后面用MT判断
                m_methods.Add(new KeyValuePair<MetadataToken, CuaMethod>(MetadataToken.Zero, m));
            }
            return m;
        }

        #region implement IType
        public Env env
        {
            get;
            private set;
        }

        public Type type
        {
            // Enums are held as int at runtime. Every other script type is held as a CuaInstance.
            get { return m_def.IsEnum ? typeof(int) : typeof(CuaInstance); }
        }


        public string name
        {
            get { return m_def.Name; }
        }


        public string fullName
        {
            get
            {
                if (string.IsNullOrEmpty(m_fullName))
                {
                    m_fullName = env.GetTypeName(m_def.FullName, gargs);
                }
                return m_fullName;
            }
        }

        public IList<IType> gargs
        {
            get;
            private set;
        }

        public Mono.Cecil.TypeDefinition def
        {
            get { return m_def; }
        }

        public bool IsEnum
        {
            get { return m_def.IsEnum; }
        }

        public bool IsArray
        {
            get { return false; }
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
            get { return false; }
        }

        public ISysType sysBaseType
        {
            get
            {
                // Falls back to the environment's object type, so an instance always has a system
                // type to build its base object from.
                return m_sysBaseType ?? env.objectType;
            }
        }

        public IType baseType
        {
            get
            {
                return this.m_baseType;
            }
        }


        SysTypeSpecify m_sysTypeArray;
        /// <summary>
        /// Built on the first call and reused. The sysType passed on later calls is not consulted.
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
        /// Matches by simple name only, not by signature. It searches this type's loaded methods,
        /// then the script base chain, then the system base type's own lookup.
        /// </summary>
        public IMethod GetMethod(string name)
        {
            for (int i = 0; i < m_methods.Count; i++)
            {
                var m = m_methods[i].Value;
                if (m.name == name)
                {
                    return m;
                }
            }
            if (baseType != null)
            {
                var ctype = baseType as CuaType;
                if (ctype != null)
                    return ctype.GetMethod(name);

                var sty = baseType as ISysType;
                return sty.GetMethod(name);
            }
            return null;
        }

        public IMethod[] GetMethods()
        {
            var result = new IMethod[m_methods.Count];
            for (int i = 0; i < m_methods.Count; i++)
            {
                result[i] = m_methods[i].Value;
            }
            return result;
        }

        /// <summary>
        /// Matches by name among the fields this type itself declares, so inherited fields are not
        /// found here.
        /// </summary>
        public IField GetField(string name, BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
        {
            for (int i = 0; i < m_fields.Count; i++)
            {
                var f = m_fields[i];
                if (f.declareType == this && f.name == name)
                {
                    return f;
                }
            }
            return null;
        }

        public IField[] GetFields(BindingFlags flags = BindingFlags.Instance | BindingFlags.Public)
        {
            // Inherited fields too, in index order, those that flags asks for (static or instance,
            // public or not).
            return m_fields.FindAll(f => (flags & (f.isStatic ? BindingFlags.Static : BindingFlags.Instance)) != 0
                && (flags & (f.isPublic ? BindingFlags.Public : BindingFlags.NonPublic)) != 0).ToArray();
        }

        public IProperty GetProperty(string name, BindingFlags flags)
        {
            return m_properties.Find(it => it.name == name);
        }

        public IProperty[] GetProperties(BindingFlags flags)
        {
            return m_properties.ToArray();
        }


        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            var list = new List<object>();
            for (int i = 0; i < m_def.CustomAttributes.Count; i++)
            {
                var attribute = m_def.CustomAttributes[i];
                if (type == env.GetType(attribute.AttributeType, null))
                {
                    list.Add(Helper.Make(env, attribute));
                }
            }
            return list.ToArray();
        }

        public bool IsDefined(IType type, bool inherit)
        {
            for (int i = 0; i < m_def.CustomAttributes.Count; i++)
            {
                var attribute = m_def.CustomAttributes[i];
                if (type == env.GetType(attribute.AttributeType, null))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A type is not its own subclass. Interfaces are not counted; only the baseType chain is
        /// walked.
        /// </summary>
        public bool IsSubclassOf(IType parent)
        {
            var t = this as IType;
            if (t == parent)
                return false;
            while (t != null)
            {
                if (t == parent)
                    return true;
                t = t.baseType;
            }
            return false;
        }

        public bool IsAssignableFrom(IType child)
        {
            var ctype = child as CuaType;
            return ctype != null && ctype.ValidCast(this);
        }

        /// <summary>
        /// Accepts this type, any interface listed directly on it, or a match found recursively in
        /// its base. At a system base, .NET assignability of the runtime types decides.
        /// </summary>
        internal bool ValidCast(IType parent)
        {
            if (parent == this)
                return true;

            if (m_interfaces.Contains(parent))
                return true;

            if (baseType != null)
            {
                var ctype = baseType as CuaType;
                if (ctype != null)
                    return ctype.ValidCast(parent);

                return parent.type.IsAssignableFrom(baseType.type);
            }

            return false;
        }

        public object InitObj()
        {
            return new CuaInstance(this);
        }

        /// <summary>
        /// Accepts objects whose script class chain contains this type, or lists it as a direct
        /// interface of any class in the chain. Anything that is not a CuaInstance gives false.
        /// </summary>
        public bool IsInst(object obj)
        {
            var cobj = obj as CuaInstance;
            if (cobj == null)
                return false;

            CuaType ctype = cobj.type as CuaType;
            while (ctype != null)
            {
                if (ctype == this || ctype.m_interfaces.Contains(this))
                {
                    return true;
                }
                ctype = ctype.baseType as CuaType;
            }

            return false;
        }
        #endregion
    }

}

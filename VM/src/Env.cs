/*
 * Holds the interpreter's type world. It reads script modules with Mono.Cecil, loads the system
 * assemblies they refer to, and turns type references into IType objects cached by full name.
 * Script types become CuaType and others SysType or SysTypeSpecify; the choice depends on whether
 * the reference's scope names a loaded module. A static table maps reflection methods that need
 * the interpreter's view of types, such as GetType or Activator.CreateInstance, to Redirection
 * delegates. Main and Call forward to the Context, and LoadModule must run before any types are
 * resolved.
 */
using System;
using System.IO;
using Mono.Cecil;
using Mono.Cecil.Mdb;
using Mono.Cecil.Pdb;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace VM
{
    public partial class Env
    {
        public string version
        {
            get { return "1.0Beta"; }
        }
        public  Util.Logger logger { get; private set; }
        internal Context context { get; private set; }
        /// <summary>
        /// Each module is stored under its name and under that name without extension, so that
        /// assembly reference names match it.
        /// </summary>
        private Dictionary<string, ModuleDefinition> m_modules = new Dictionary<string, ModuleDefinition>();
        /// <summary>
        /// Holds one assembly per simple name, the highest version seen in the domain; FindSysType
        /// picks from it by scope name.
        /// </summary>
        private List<Assembly> m_assemblies = new List<Assembly>();
        /// <summary>
        /// Type definitions from every loaded module, nested ones included, keyed by Cecil full
        /// name; the first definition of a name is kept.
        /// </summary>
        private Dictionary<string, TypeDefinition> m_defs = new Dictionary<string, TypeDefinition>();
        internal SysType objectType { get; private set; }
        internal SysType voidType { get; private set; }
        private SysTypeManager m_sysTypes = new SysTypeManager();
        /// <summary>
        /// Cache of resolved types by full name; GetType(TypeReference) consults it before parsing,
        /// and the first type added under a name stays.
        /// </summary>
        private Dictionary<string, IType> m_types = new Dictionary<string, IType>();
        public IList<IType> GetAllTypes()
        {
            return m_types.Values.ToArray();
        }

        #region redirect
        public delegate object Redirection(Env env, object self, object[] args, IType[] gargs);
        /// <summary>
        /// Static, and so shared by every Env.
        /// </summary>
        private static Dictionary<MethodBase, Redirection> m_redirections = new Dictionary<MethodBase, Redirection>();
        /// <summary>
        /// Maps a system type to the bridge type that Cross instantiates to present a script
        /// instance as that system type.
        /// </summary>
        private static Dictionary<Type, Type> m_crosser = new Dictionary<Type, Type>();
        private static Dictionary<Type, MethodInfo> m_cloneCaches = new Dictionary<Type, MethodInfo>();
        private static Dictionary<Type, DelegateBridge.IBridge> m_bridges = new Dictionary<Type, DelegateBridge.IBridge>();
        /// <summary>
        /// Registers redirections for array initialisation, the Activator.CreateInstance overloads,
        /// the MemberInfo IsDefined extensions, typeof handles, object.GetType and Exception.GetType
        /// (which hides it), keyed by their MethodBase.
        /// </summary>
        static Env()
        {
            var def = typeof(System.Runtime.CompilerServices.RuntimeHelpers).GetMethod("InitializeArray");
            m_redirections.Add(def, Redirections.InitializeArray);

            var defs = typeof(Activator).GetMethods();
            for (int i = 0; i < defs.Length; i++)
            {
                def = defs[i];
                // The CreateInstance overloads are split by shape: the generic one, and the
                // non-generic ones taking one or two parameters. Other overloads stay
                // unredirected.
                if (def.Name == "CreateInstance" && def.IsGenericMethodDefinition)
                    m_redirections.Add(def, Redirections.CreateInstanceT);
                else if (def.Name == "CreateInstance" && def.GetParameters().Length == 1)
                    m_redirections.Add(def, Redirections.CreateInstance1);
                else if (def.Name == "CreateInstance" && def.GetParameters().Length == 2)
                    m_redirections.Add(def, Redirections.CreateInstance2);
            }
            foreach (var isDefined in typeof(CustomAttributeExtensions).GetMethods())
                if (isDefined.Name == "IsDefined" && isDefined.GetParameters()[0].ParameterType == typeof(MemberInfo))
                    m_redirections.Add(isDefined, Redirections.IsDefined);
            def = typeof(Type).GetMethod("GetTypeFromHandle");
            m_redirections.Add(def, Redirections.GetTypeFromHandle);
            def = typeof(object).GetMethod("GetType");
            m_redirections.Add(def, Redirections.GetType);
            def = typeof(Exception).GetMethod("GetType");
            m_redirections.Add(def, Redirections.GetType);
        }
        /// <summary>
        /// A constructed generic method such as CreateInstance&lt;Foo&gt; is looked up first by its
        /// definition, CreateInstance&lt;T&gt;, and only then by itself; a null result means the
        /// method is called normally.
        /// </summary>
        internal static Redirection Redirect(MethodInfo def)
        {
            Redirection ret = null;
            if (def != null)
            {
                if (def.IsGenericMethod && !def.IsGenericMethodDefinition)
                {
                    if (!m_redirections.TryGetValue(def.GetGenericMethodDefinition(), out ret))
                        m_redirections.TryGetValue(def, out ret);
                }
                else
                    m_redirections.TryGetValue(def, out ret);
            }
            return ret;
        }
        public static void RegCrosser(Type t, Type crosser)
        {
            m_crosser[t] = crosser;
        }
        /// <summary>
        /// A registered crosser wins. Otherwise, object gets the script instance itself, and a type
        /// that the instance's type or its system base can be assigned to gets its sysObj. Anything
        /// else gives null.
        /// </summary>
        internal static object Cross(CuaInstance src, Type dstType, params object[] args)
        {
            Type crosser;
            if (m_crosser.TryGetValue(dstType, out crosser))
            {
                // The crosser is built with the given args and then bound to the script instance
                // through Create.
                var bridge = Helper.ActivatorCreateInstance(crosser, args) as ICrosserBridge;
                bridge.Create(src);
                return bridge;
            }
            if (dstType == typeof(object))
                return src;
            if (dstType.IsAssignableFrom(src.type.type) || (src.sysBaseType != null && dstType.IsAssignableFrom(src.sysBaseType.type)))
                return src.sysObj;
            return null;
        }
        internal static MethodInfo GetMemberwiseClone(Type t)
        {
            // Locked because the cache is static and shared; the lookup result is cached per type.
            lock (m_cloneCaches)
            {
                MethodInfo ret = null;
                if (!m_cloneCaches.TryGetValue(t, out ret))
                    m_cloneCaches.Add(t, ret = t.GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic));
                return ret;
            }
        }
        internal static DelegateBridge.IBridge GetBridge(Type t)
        {
            // GetBridge and AddBridge take the same lock, so reads and writes of the dictionary
            // never interleave.
            lock (m_bridges)
            {
                DelegateBridge.IBridge ret;
                m_bridges.TryGetValue(t, out ret);
                return ret;
            }
        }
        internal static void AddBridge(Type t, DelegateBridge.IBridge bridge)
        {
            lock (m_bridges)
            {
                m_bridges[t] = bridge;
            }
        }
        #endregion

        #region load&parse
        /// <summary>
        /// Shared buffer reused by type-name building and trace dumping; its contents last only
        /// until its next use.
        /// </summary>
        internal StringBuilder scratchBuilder = new StringBuilder(256);
        public Env(Util.Logger loger, string refAssemblyPath)
        {
            // The Context is built first; objectType and voidType come from the system type
            // manager, and voidType is what HasRet compares against.
            context = new Context(this);
            logger = loger;
            m_refAssemblyPath = refAssemblyPath;
            objectType = m_sysTypes.GetType(this, typeof(object));
            voidType = m_sysTypes.GetType(this, typeof(void));
        }
        private string m_refAssemblyPath;
        /// <summary>
        /// Assemblies already walked by LoadRefAssembly.
        /// </summary>
        private HashSet<Assembly> m_walked = new HashSet<Assembly>();
        public void LoadModule(IList<RawCode> codes)
        {
            MdbReaderProvider mdbProvider = new MdbReaderProvider();
            PdbReaderProvider pdbProvider = new PdbReaderProvider();
            for (int i = 0; i < codes.Count; i++)
            {
                // Symbols come from the pdb when one is given, else from the mdb, else none are
                // read.
                ModuleDefinition def = ModuleDefinition.ReadModule(new MemoryStream(codes[i].dll));
                if (codes[i].pdb != null)
                {
                    def.ReadSymbols(pdbProvider.GetSymbolReader(def, new MemoryStream(codes[i].pdb)));
                }
                else if (codes[i].mdb != null)
                {
                    def.ReadSymbols(mdbProvider.GetSymbolReader(def, new MemoryStream(codes[i].mdb)));
                }
                m_modules.Add(def.Name, def);
                // Module names must be unique, because Add throws when either key already exists,
                // for example for a second Foo.dll.
                m_modules.Add(Path.GetFileNameWithoutExtension(def.Name), def);
                for (int j = 0; j < def.AssemblyReferences.Count; j++)
                {
                    AssemblyNameReference asmRef = def.AssemblyReferences[j];
                    // A reference to a script module is skipped only if that module was read
                    // earlier in this list.
                    if (m_modules.ContainsKey(asmRef.Name))
                        continue;
                    // As in LoadRefAssembly, a reference not on the reference path is bound by the
                    // domain.
                    if (!LoadAssembly(asmRef.Name, asmRef.Version))
                        LoadRefAssembly(AppDomain.CurrentDomain.Load(new AssemblyName(asmRef.FullName)));
                }
                for (int c = 0; c < def.Types.Count; c++)
                {
                    GatherDef(def.Types[c]);
                }
            }
            // After all modules are read, the domain's assemblies are merged into m_assemblies by
            // simple name, keeping the higher version when a name repeats.
            var asms = AppDomain.CurrentDomain.GetAssemblies();
            for (int i = 0; i < asms.Length; i++)
            {
                var asm = asms[i];
                int index = m_assemblies.FindIndex(it => it.GetName().Name == asm.GetName().Name);
                if (index < 0)
                    m_assemblies.Add(asm);
                else if (asm.GetName().Version > m_assemblies[index].GetName().Version)
                    m_assemblies[index] = asm;
            }
            // Every non-generic definition is resolved now so that it sits in m_types; generic
            // definitions are resolved only when GetType meets a concrete instantiation.
            foreach (var it in m_defs)
            {
                if (!it.Value.HasGenericParameters)
                {
                    GetType(it.Value, null, null);
                }
            }
        }
        private void GatherDef(TypeDefinition typeDef)
        {
            if (!m_defs.ContainsKey(typeDef.FullName))
            {
                m_defs.Add(typeDef.FullName, typeDef);
            }
            for (int i = 0; i < typeDef.NestedTypes.Count; i++)
            {
                GatherDef(typeDef.NestedTypes[i]);
            }
        }
        /// <summary>
        /// Returns null for generic parameters, by-ref types and array types. Other type
        /// specifications, such as generic instances, reduce to their element type. Nested
        /// references are found among the declaring definition's nested types, and top-level ones
        /// in m_defs.
        /// </summary>
        internal TypeDefinition RetriveDefinition(TypeReference typeRef)
        {
            if (typeRef.IsGenericParameter)
                return null;
            var ts = typeRef as TypeSpecification;
            if (ts != null)
            {
                if (typeRef.IsByReference || typeRef is ArrayType)
                    return null;
                return RetriveDefinition(ts.ElementType);
            }
            TypeDefinition ret = typeRef as TypeDefinition;
            if (ret != null)
                return ret;
            if (typeRef.DeclaringType != null)
            {
                var dcl = RetriveDefinition(typeRef.DeclaringType);
                // A nested definition that contains generic parameters is skipped even when the
                // names match.
                for (int i = 0; i < dcl.NestedTypes.Count; i++)
                {
                    var def = dcl.NestedTypes[i];
                    if (!def.ContainsGenericParameter && def.FullName == typeRef.FullName)
                        return def;
                }
                return null;
            }
            // The result is null when no loaded module defines that full name.
            m_defs.TryGetValue(typeRef.FullName, out ret);
            return ret;
        }
        /// <summary>
        /// An exact name and version match in the domain counts as loaded. Otherwise the dll is
        /// taken from the reference path, and false is returned if it is not there or there is no
        /// reference path.
        /// </summary>
        public bool LoadAssembly(string name, Version version)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // Only an exact version counts; the same name at another version falls through to the
            // reference path.
            if (Array.Exists(assemblies, it => it.GetName().Name == name && it.GetName().Version == version))
                return true;
            // For name Foo and reference path refs, this gives refs combined with Foo.dll.
            string path = m_refAssemblyPath == null ? null : Path.Combine(m_refAssemblyPath, name) + ".dll";
            if (path != null && File.Exists(path))
            {
                LoadRefAssembly(Assembly.LoadFrom(path));
                return true;
            }
            return false;
        }
        private void LoadRefAssembly(Assembly assembly)
        {
            // Each assembly is walked once: a reference bound at another version than asked for
            // is met again, and references can form a cycle.
            if (!m_walked.Add(assembly))
                return;
            var assemblyRefs = assembly.GetReferencedAssemblies();
            for (int i = 0; i < assemblyRefs.Length; i++)
            {
                var assemblyRef = assemblyRefs[i];
                // Only references that are not already present at their exact version are loaded,
                // from the reference path or by the domain, and each of those is walked in turn.
                if (!Array.Exists(AppDomain.CurrentDomain.GetAssemblies(), it => it.GetName().Name == assemblyRef.Name && it.GetName().Version == assemblyRef.Version))
                {
                    if (!LoadAssembly(assemblyRef.Name, assemblyRef.Version))
                        LoadRefAssembly(AppDomain.CurrentDomain.Load(assemblyRefs[i]));
                }
            }
        }

        private abstract partial class ITypeParser
        {
            /// <summary>
            /// Norm builds a type from a plain reference, and Inst builds one from a generic
            /// instance and its already-resolved arguments.
            /// </summary>
            protected abstract IType Norm(Env env, TypeReference typeRef);
            protected abstract IType Inst(Env env, GenericInstanceType git, IType[] gargs);
        }
        private class SysTypeManager
        {
            private class TypeGroup
            {
                public SysType system;
                public List<SysTypeSpecify> specifies = new List<SysTypeSpecify>();
            }
            /// <summary>
            /// One group per system Type: the plain SysType plus the specialisations whose generic
            /// arguments include script types.
            /// </summary>
            private Dictionary<Type, TypeGroup> m_sysTypes = new Dictionary<Type, TypeGroup>();
            private TypeGroup GetGroup(Env env, Type type)
            {
                // A by-ref type shares its element type's group, so ref int and int map to one
                // SysType.
                if (type.IsByRef)
                {
                    type = type.GetElementType();
                }
                var ret = default(TypeGroup);
                if (!m_sysTypes.TryGetValue(type, out ret))
                {
                    var gargs = Helper.NullTypes;
                    if (type.IsConstructedGenericType)
                    {
                        gargs = new IType[type.GenericTypeArguments.Length];
                        for (int i = 0; i < type.GenericTypeArguments.Length; i++)
                        {
                            // Type arguments are resolved recursively, so List<int> first creates
                            // the group for int.
                            gargs[i] = GetType(env, type.GenericTypeArguments[i]);
                        }
                    }
                    m_sysTypes.Add(type, ret = new TypeGroup { system = new SysType(env, type, gargs, null) });
                }
                return ret;
            }
            public SysType GetType(Env env, Type type)
            {
                return GetGroup(env, type).system;
            }
            public IType GetType(Env env, Type type, IType elementType)
            {
                var typeGroup = GetGroup(env, type);
                // An element type that implements IArrayTypeMake builds the array type from the
                // system one; otherwise the plain SysType is returned.
                var ret = elementType as IArrayTypeMake;
                if (ret != null)
                {
                    return ret.GetSysTypeArray(typeGroup.system);
                }
                return typeGroup.system;
            }

            public IType GetType(Env env, Type type, IType[] gargs)
            {
                var typeGroup = GetGroup(env, type);
                // A SysTypeSpecify is needed only when some argument is a script type or a
                // specialisation. An existing one with matching arguments is reused, so each
                // argument list gets one instance.
                if (Array.Exists(gargs, it => it is CuaType || it is SysTypeSpecify))
                {
                    for (int i = 0; i < typeGroup.specifies.Count; i++)
                    {
                        if (Helper.ArgTypesMatch(typeGroup.specifies[i].gargs, gargs))
                        {
                            return typeGroup.specifies[i];
                        }
                    }
                    SysTypeSpecify ret = new SysTypeSpecify(typeGroup.system, gargs, null);
                    typeGroup.specifies.Add(ret);
                    return ret;
                }
                return typeGroup.system;
            }
        }
        private class CuaTypeParser : ITypeParser
        {
            protected override IType Norm(Env env, TypeReference typeRef)
            {
                // The type is registered before Init, so a lookup of its name during Init finds it
                // in the cache.
                CuaType ret = new CuaType(env, env.RetriveDefinition(typeRef));
                env.Add(ret);
                ret.Init();
                return ret;
            }

            protected override IType Inst(Env env, GenericInstanceType git, IType[] gargs)
            {
                CuaType ret = new CuaType(env, git, gargs);
                // If a generic instance with the same full name was already resolved, that one is
                // returned and the new object is dropped.
                var existing = env.GetType(ret.fullName);
                if (existing != null)
                    return existing;
                env.Add(ret);
                ret.Init();
                return ret;
            }
        }
        private class SysTypeParser : ITypeParser
        {
            protected override IType Norm(Env env, TypeReference typeRef)
            {
                // FindSysType gives the reflection Type and GetType(Type) wraps it; Add caches the
                // result only if its name is new.
                var sys = env.FindSysType(typeRef);
                var ret = env.GetType(sys);
                env.Add(ret);
                return ret;
            }

            protected override IType Inst(Env env, GenericInstanceType git, IType[] args)
            {
                // A Type argument becomes IType (Helper.ScriptSide): a Dictionary<Type, int> keeps
                // each script type apart.
                var sys = env.FindSysType(git).MakeGenericType(Array.ConvertAll(args, it => Helper.ScriptSide(it.type)));
                // The specialisation is keyed on the script-side arguments, not only on the
                // reflection type.
                var ret = env.m_sysTypes.GetType(env, sys, args);
                env.Add(ret);
                return ret;
            }
        }
        private void Add(IType type)
        {
            if (!m_types.ContainsKey(type.fullName))
            {
                m_types.Add(type.fullName, type);
            }
        }
        //字符串变成类型
        internal IType GetType(TypeReference typeRef, IList<IType> targs = null, IList<IType> margs = null)
        {
            // Name lookup comes first. On a miss, a scope naming a loaded script module uses the
            // Cua parser and anything else the system parser. targs and margs are the declaring
            // type's and the method's generic arguments.
            IType ret = GetType(typeRef.FullName);
            if (ret != null)
                return ret;
            return m_modules.ContainsKey(typeRef.Scope.Name) ? m_cuaparser.Init(this, typeRef, targs, margs) : m_sysparser.Init(this, typeRef, targs, margs);
        }
        private ITypeParser m_cuaparser = new CuaTypeParser();
        private ITypeParser m_sysparser = new SysTypeParser();
        //解析方法参数及返回值类型
        internal MethodTypes GetMethodTypes(MethodReference mRef, IType declareType, CuaMethod caller = null)
        {
            MethodTypes ret;
            ret = default(MethodTypes);
            // For a generic call made from generic code, each argument is resolved with the
            // caller's arguments, so a T there becomes the caller's concrete type.
            if (mRef.IsGenericInstance)
            {
                GenericInstanceMethod inst = mRef as GenericInstanceMethod;
                ret.gargs = new IType[inst.GenericArguments.Count];
                for (int k = 0; k < inst.GenericArguments.Count; k++)
                {
                    // The arguments are written in the caller's terms (its type's and its own).
                    ret.gargs[k] = this.GetType(inst.GenericArguments[k], caller?.declareType.gargs, caller?.mtypes.gargs);
                }
            }
            else
            {
                ret.gargs = Helper.NullTypes;
            }
            //return type
            ret.returnType = this.GetType(mRef.ReturnType, declareType.gargs, ret.gargs);
            //parameter types
            if (mRef.Parameters.Count > 0)
            {
                ret.args = new IType[mRef.Parameters.Count];
                for (int i = 0; i < mRef.Parameters.Count; i++)
                {
                    ret.args[i] = this.GetType(mRef.Parameters[i].ParameterType, declareType.gargs, ret.gargs);
                }
            }
            else
            {
                ret.args = Helper.NullTypes;
            }
            return ret;
        }

        //解析field类型
        internal IType GetFieldType(FieldDefinition def, IType declareType)
        {
            // Fields have no method arguments, so only the declaring type's arguments are passed.
            return this.GetType(def.FieldType, declareType.gargs, null);
        }
        // 动态类型转换（主要是泛型变量）
        internal IType DynamicType(TypeReference typeRef, CuaMethod caller)
        {
            // caller must be non-null; its declaring type's and method's generic arguments fill in
            // any generic parameters.
            return this.GetType(typeRef, caller.declareType.gargs, caller.mtypes.gargs);
        }
        private Type FindSysType(TypeReference typeRef)
        {
            // One level of specialisation, such as an array or a generic instance, is stripped to
            // its element type first.
            var ts = typeRef as TypeSpecification;
            if (ts != null)
            {
                typeRef = (typeRef as TypeSpecification).ElementType;
            }
            if (typeRef.IsNested)
            {
                // Nested types are found through their declaring type, by simple name.
                var p = FindSysType(typeRef.DeclaringType);
                return p.GetNestedType(typeRef.Name);
            }
            // The assembly is chosen from m_assemblies by the reference's scope name.
            var asm = m_assemblies.Find(it => it.GetName().Name == typeRef.Scope.Name);
            var tp = asm.GetType(typeRef.FullName);
            if (tp == null && typeRef.IsArray)
            {
                tp = asm.GetType(typeRef.FullName.Replace("0...", ""));
            }
            return tp;
        }

        public IType GetType(Type systemType)
        {
            return m_sysTypes.GetType(this, systemType);
        }
        /// <summary>
        /// Returns null when no type of that name has been resolved yet.
        /// </summary>
        public IType GetType(string fullname)
        {
            IType ret = null;
            m_types.TryGetValue(fullname, out ret);
            return ret;
        }
        #endregion
        internal string GetTypeName(string fullName, IList<IType> gargs)
        {
            return Helper.GetTypeName(scratchBuilder, fullName, gargs);
        }
        /// <summary>
        /// Main logs a failure and returns a default value; Call logs it and lets it propagate.
        /// </summary>
        public object Main(IMethod method, object pThis, params object[] args)
        {
            return context.CallR(method, pThis, args, true);
        }
        public object Call(IMethod method, object pThis, params object[] args)
        {
            return context.CallR(method, pThis, args, false);
        }
        /// <summary>
        /// Builds the trace from the frames currently running, without popping them.
        /// </summary>
        public string RetriveAndDumpStackTrace(LinkedList<string> traces, string message)
        {
            return context.RetriveAndDumpStackTrace(traces, message);
        }

    }
}

/*
 * A static front door that puts one API over three loading modes for looking up types and methods,
 * creating objects and invoking them. StartUp must come first. In CUA mode it builds an Env and
 * loads the modules into the interpreter, in Dll mode it loads the assemblies with their symbols,
 * and in every mode it snapshots the domain's assemblies. Later calls branch on mode, passing
 * script types and IMethod values to the Env and using reflection otherwise. Results are typed
 * object so that callers can hold either kind.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace VM
{
    public class CuaEntry
    {
        public enum AssemblyType
        {
            CUA,
            Dll,
            UnityPlugin,
        }
        /// <summary>
        /// Set by StartUp and read by every lookup; before StartUp it holds CUA, the enum's zero
        /// value.
        /// </summary>
        private static AssemblyType m_mode;
        public static AssemblyType mode
        {
            get
            {
                return m_mode;
            }
        }
        /// <summary>
        /// Assemblies loaded in Dll mode, searched in load order.
        /// </summary>
        private static List<Assembly> m_assembly = new List<Assembly>();
        private static Env m_env;
        public static void StartUp(AssemblyType mode, IList<RawCode> codes, Util.Logger logger, string refAssemblyPath=null)
        {
            // UnityPlugin loads nothing here, so its lookups fall through to the domain snapshot.
            switch(m_mode = mode)
            {
                case AssemblyType.CUA:
                    m_env = new Env(logger, refAssemblyPath);
                    m_env.LoadModule(codes);
                    break;
                case AssemblyType.Dll:
                    for (int i = 0; i < codes.Count; i++)
                    {
                        m_assembly.Add (Assembly.Load(codes[i].dll, codes[i].pdb));
                    }
                    break;
            }
            // The snapshot is taken once, so assemblies loaded into the domain after StartUp are
            // not seen by the default-mode lookups.
            m_domainAssemblies = AppDomain.CurrentDomain.GetAssemblies();
        }
        private static Assembly[] m_domainAssemblies;

        public static object GetType(string fullName)
        {
            switch(mode)
            {
                case AssemblyType.CUA:
                    return m_env.GetType(fullName);
                case AssemblyType.Dll:
                    return GetType(fullName, m_assembly);
                default:
                    return GetType(fullName, m_domainAssemblies);
            }
        }
        /// <summary>
        /// The first assembly in list order that knows the name wins; the result is null when none
        /// does.
        /// </summary>
        private static object GetType(string fullName, IList<Assembly> assemblies)
        {
            for (int i = 0; i < assemblies.Count; i++)
            {
                var type = assemblies[i].GetType(fullName);
                if (type != null) return type;
            }
            return null;
        }
        /// <summary>
        /// The scope is an assembly simple name. It is ignored in CUA mode, and in the other modes
        /// an unknown scope gives null.
        /// </summary>
        public static object GetType(string fullName, string scope=null)
        {
            // A null or empty scope behaves like the unscoped overload.
            if (string.IsNullOrEmpty(scope)) return GetType(fullName);
            switch(mode)
            {
                case AssemblyType.CUA:
                    return m_env.GetType(fullName);
                case AssemblyType.Dll:
                    var assembly = m_assembly.Find(it => it.GetName().Name == scope);
                    return assembly == null ? null : assembly.GetType(fullName);
                default:
                    var defaultAssembly = Array.Find(m_domainAssemblies, it => it.GetName().Name == scope);
                    return defaultAssembly == null ? null : defaultAssembly.GetType(fullName);
            }
        }
        public static object CtorInvoke(object type)
        {
            // A script type is created with InitObj, and then its .ctor is run through Main with
            // Helper.NullTypes as the arguments. Because Main logs failures and returns a default,
            // an object is returned even if the constructor fails. Any other type goes to
            // Helper.ActivatorCreateInstance.
            var cuaType = type as IType;
            if (cuaType != null)
            {
                object ret = cuaType.InitObj();
                var ctor = cuaType.GetMethod(".ctor");
                m_env.Main(ctor, ret, Helper.NullTypes);
                return ret;
            }

            return Helper.ActivatorCreateInstance(type as Type);
        }
        public static object GetMethod(object type, string methodName, params Type[] types)
        {
            if (mode == AssemblyType.CUA)
            {
                if (types.Length > 0)
                {
                    // Each System.Type is mapped to the Env's IType so the signature can be
                    // matched against script methods; the return type is left null and so is not
                    // part of the match.
                    var argumentUsedType = Array.ConvertAll(types, it => m_env.GetType(it));
                    return CuaMethod(type as CuaType, methodName, new MethodTypes { returnType = null, args = argumentUsedType, gargs = Helper.NullTypes });
                }
                else
                {
                    return CuaMethod(type as CuaType, methodName, new MethodTypes { returnType = null, args = Helper.NullTypes, gargs = Helper.NullTypes });
                }
            }
            else
            {
                var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                return (type as Type).GetMethod(methodName, flags, null, types, null);
            }
        }
        public static IMethod CuaMethod(IType type, string methodName, MethodTypes mtypes)
        {
            // The method is matched by name and argument types through CuaType.FindMethod.
            return (type as CuaType).FindMethod(methodName, string.Empty, mtypes, true);
        }

        public static object Invoke(object method, object self, params object[] objs)
        {
            if (mode == AssemblyType.CUA)
            {
                // CUA mode goes through Env.Main, so a failure inside the script is logged and a
                // default value is returned instead of an exception being raised.
                return m_env.Main((IMethod)method, self, objs);
            }
            else
            {
                var methodInfo = method as MethodInfo;
                return methodInfo.Invoke(self, objs);
            }
        }
        public static object CarefullyCall(object type, string methodName, object self, params object[] objs)
        {
            if (mode == AssemblyType.CUA)
            {
                // With no arguments, the lookup matches an empty parameter list; with arguments,
                // only the name is passed to GetMethod.
                IMethod cuaMethod = objs.Length == 0 ? (IMethod)GetMethod(type, methodName) : (type as CuaType).GetMethod(methodName);
                // In both branches a missing method gives null rather than an error.
                return cuaMethod == null ? null : m_env.Main(cuaMethod, self, objs);
            }
            else
            {
                var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                // Reflection's name-only GetMethod throws AmbiguousMatchException when the name is
                // overloaded.
                var method = (type as Type).GetMethod(methodName, flags);
                return method == null ? null : method.Invoke(self, objs);
            }
        }
    }
}

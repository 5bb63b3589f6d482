/*
 * Wraps a host MethodBase as a VM method and runs it when VM code calls host code. Invoke tries
 * three steps in order: a redirect from Env.Redirect, then the Redirections dispatchers when the
 * declaring type is a reflection class, and finally a real reflection call. For that call,
 * arguments are converted to the parameter types, and constructors get separate handling for
 * object, CuaInstance targets, delegates and new host objects. Ref and out results are written
 * back through Ref onto the VM stack. Exceptions are unwrapped from reflection before they
 * propagate.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VM
{
    class SysMethod : IMethod, IRedirectTypeSpecify<SysMethod>
    {
        MethodBase m_def = null;
        MethodTypes m_types;
        ISysType m_declareType;

        public MethodBase def => m_def;
        public bool isStatic => m_def.IsStatic;
        public bool isPrivate => m_def.IsPrivate;
        public bool isPublic => m_def.IsPublic;
        public string name => m_def.Name;
        public IType declareType => m_declareType;
        public MethodTypes mtypes => m_types;
        /// <summary>
        /// Calls GetParameters again on each access.
        /// </summary>
        public int paramscount => m_def.GetParameters().Length;

        public override string ToString()
        {
            return m_def.Name;
        }

        /// <summary>
        /// Used only by Redirect.
        /// </summary>
        SysMethod()
        {

        }

        public SysMethod(SysType declareType, MethodBase def, MethodTypes mtypes)
        {
            m_declareType = declareType;
            m_types = mtypes;
            // A generic method definition is closed here with mtypes.gargs, each passed through
            // Helper.ScriptSide, so m_def can be invoked and def reports the closed method.
            if (def.IsGenericMethodDefinition)
            {
                m_def = (def as MethodInfo).MakeGenericMethod(Array.ConvertAll(mtypes.gargs, it => Helper.ScriptSide(it.type)));
            }
            else
                m_def = def;
        }

        /// <summary>
        /// Returns a copy that keeps the closed method and its types but reports the given
        /// SysTypeSpecify as declaring type.
        /// </summary>
        SysMethod IRedirectTypeSpecify<SysMethod>.Redirect(SysTypeSpecify specify)
        {
            return new SysMethod
            {
                m_declareType = specify,
                m_def = m_def,
                m_types = m_types
            };
        }

        public object Invoke(Env env, object self, object[] args)
        {
            try
            {
                // The redirect entry is looked up by the method itself and receives the method's
                // generic arguments as its last parameter. Constructors are not MethodInfo and
                // pass null.
                var redir = Env.Redirect(m_def as MethodInfo);
                if (redir != null)
                {
                    return redir(env, self, args, mtypes.gargs);
                }
                else if (Helper.ImplementBase(typeof(System.Type), m_declareType.type))
                {
                    // Type, FieldInfo, MethodBase and PropertyInfo all derive from MemberInfo, so
                    // the MemberInfo test must stay last or it would take their calls. In these
                    // branches self is the VM wrapper object.
                    return Redirections.TypeReflection(env, self as IType, args, m_def);
                }
                else if (Helper.ImplementBase(typeof(System.Reflection.FieldInfo), m_declareType.type))
                {
                    return Redirections.FieldReflection(env, self as IField, args, m_def);
                }
                else if (Helper.ImplementBase(typeof(System.Reflection.MethodBase), m_declareType.type))
                {
                    return Redirections.MethodReflection(env, self as IMethod, args, m_def);
                }
                else if (Helper.ImplementBase(typeof(System.Reflection.PropertyInfo), m_declareType.type))
                {
                    return Redirections.PropertyReflection(env, self as IProperty, args, m_def);
                }
                else if (Helper.ImplementBase(typeof(System.Reflection.MemberInfo), m_declareType.type))
                {
                    return Redirections.MemberInfoReflection(env, self as IMemberInfo, args, m_def);
                }
                else
                {
                    // Converted arguments go into a new array because reflection writes ref and
                    // out results back into the array it is given. The indexes of by-ref
                    // parameters are kept so those results can be copied out afterwards. The loop
                    // runs over the parameter count, so args must be at least that long.
                    var a = args;
                    List<int> refs = null;
                    if (args != null && args.Length > 0)
                    {
                        refs = new List<int>();
                        a = new object[args.Length];
                        var parameters = m_def.GetParameters();
                        for (int i = 0, c = parameters.Length; i < c; ++i)
                        {
                            var t = parameters[i].ParameterType;
                            a[i] = Helper.ToSystemObj(env, args[i], t);
                            if (t.IsByRef)
                                refs.Add(i);
                        }
                    }
                    if (m_def.IsConstructor)
                    {
                        // Object's constructor has nothing to do, so calls on it return null at
                        // once.
                        if (m_declareType.type == typeof(object))
                        {
                            return null;
                        }
                        var cua = self as CuaInstance;
                        // When a CuaInstance is the target, it gets the converted arguments
                        // through CtorSysObj before self is converted to the host type.
                        if (cua != null)
                        {
                            cua.CtorSysObj(a);
                        }
                        self = Helper.ToSystemObj(env, self, m_declareType.type);
                        // Delegate construction arrives as (target, method) in a[0] and a[1]. A
                        // CuaMethod becomes a delegate from the target instance, or from the
                        // declaring CuaType's static instance when the method is static. A
                        // SysMethod becomes a host delegate through Delegate.CreateDelegate.
                        if (m_declareType.type.IsSubclassOf(typeof(Delegate)))
                        {
                            var m = a[1] as CuaMethod;
                            if (m != null)
                            {
                                cua = a[0] as CuaInstance;
                                if (m.isStatic) cua = ((CuaType)m.declareType).staticInstance;
                                return cua.GetDelegate(m_declareType.type, m);
                            }
                            else
                            {
                                var s = a[1] as SysMethod;
                                return Delegate.CreateDelegate(m_declareType.type, a[0], s.def as MethodInfo);
                            }
                        }
                        // Static constructors are invoked without a target.
                        if (m_def.IsStatic)
                        {
                            return (m_def as ConstructorInfo).Invoke(a);
                        }
                        else
                        {
                            // A null self means a host object is being created, not initialised,
                            // by this very constructor (a null argument fits several overloads).
                            // Abstract types give null.
                            if (self == null)
                            {
                                if (!m_declareType.type.IsAbstract)
                                {
                                    var made = (m_def as ConstructorInfo).Invoke(a);
                                    var specify = m_declareType as SysTypeSpecify;
                                    // When the declaring type is a SysTypeSpecify, the new host
                                    // object is wrapped in a CuaInstance of that type.
                                    return specify != null ? new CuaInstance(specify, made) : made;
                                }
                                return null;
                            }
                            // With an existing self, the constructor runs again on that object
                            // through MethodBase.Invoke.
                            return m_def.Invoke(self, a);
                        }
                    }
                    else
                    {
                        self = Helper.ToSystemObj(env, self, m_declareType.type);
                        if (refs != null && refs.Count > 0)
                        {
                            // After the call, each by-ref slot in a holds its result. That result
                            // is wrapped as a StackObject and stored onto env.context.stack
                            // through the Ref at the same index in the original args.
                            var ret = m_def.Invoke(self, a);
                            for (int i = 0; i < refs.Count; i++)
                            {
                                var index = refs[i];
                                var newObj = new StackObject(a[index]);
                                (args[index] as Ref).SetValue(env.context.stack, newObj);
                            }
                            return ret;
                        }
                        else
                        {
                            return m_def.Invoke(self, a);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reflection wraps what the host method threw; that exception goes on as it is, so
                // a script catch of its type matches. A CuaException passing through a host frame
                // gets that frame's trace and method name appended, so it collects the full mixed
                // call path.
                if (e is TargetInvocationException && e.InnerException != null)
                    e = e.InnerException;
                if (e is CuaException)
                {
                    var t = e as CuaException;
                    t.traces.AddLast(e.StackTrace);
                    t.traces.AddLast(m_declareType.name + ":" + m_def.Name);
                }
                // Rethrows the exception with its original stack trace kept; the throw after it is
                // never reached.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
                throw;
            }
        }

        /// <summary>
        /// Converts arguments the same way Invoke does, but without recording by-ref slots.
        /// </summary>
        object[] ToSys(Env env, object[] args)
        {
            var a = args;
            if (args != null && args.Length > 0)
            {
                a = new object[args.Length];
                var parameters = m_def.GetParameters();
                for (int i = 0, c = parameters.Length; i < c; ++i)
                    a[i] = Helper.ToSystemObj(env, args[i], parameters[i].ParameterType);
            }

            return a;
        }

        public object[] GetCustomAttributes(IType type, bool inherit)
        {
            return m_def.GetCustomAttributes(type.type, inherit);
        }

        public bool IsDefined(IType type, bool inherit)
        {
            return m_def.IsDefined(type.type, inherit);
        }
    }
}

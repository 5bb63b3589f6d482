/*
 * Turns a script method, plus a receiver for instance methods, into a real delegate of a requested
 * host type, so host code can call script code through it. MakeDelegate first asks Env for a
 * bridge registered for that delegate type. If there is none, it reads the delegate's Invoke
 * signature, picks one of the nested Action or Func bridge classes closed over those parameter and
 * return types, creates it with Helper.ActivatorCreateInstance and registers it through
 * Env.AddBridge. In every case it then calls the bridge's Create. Create builds a lambda through a
 * private Bridge delegate type of the same signature; the lambda packs the call arguments into an
 * object array and runs the method with env.Call. Delegate.CreateDelegate then rebinds the
 * lambda's target and method to the requested type.
 */
namespace VM
{
    using System;

    /// <summary>
    /// 注意委托目标MethodInfo.Invoke 不可用: Linq.Expression.Call也模糊，因为要生成ByRef类型Linq.Expression所以也不行
    /// </summary>
    class DelegateBridge
    {
        /// <summary>
        /// deletype must be a delegate type, since its Invoke method is read; env comes from the
        /// method's declaring type, not from the caller.
        /// </summary>
        public static Delegate MakeDelegate(Type deletype, CuaInstance self, IMethod method)
        {
            // A bridge already registered for this delegate type is reused; otherwise one is built
            // below and registered so later calls skip the reflection.
            var bridge = Env.GetBridge(deletype);
            if (bridge != null)
            {
                // On this reuse path the receiver is dropped inline for static methods, with the
                // same effect as the self = null step below.
                return bridge.Create(deletype, method.declareType.env, method.isStatic ? null : self, method);
            }

            // The Invoke signature decides the bridge shape. For example, a delegate returning
            // void and taking (int, string) has two parameters and void return, so it gets
            // Action2<int, string>.
            var invokeInfo = deletype.GetMethod("Invoke");

            // Static methods get no receiver, so a bridge created by a static call never keeps an
            // instance alive.
            if (method.isStatic)
                self = null;

            Type delebridgetype = null;
            var pinfos = invokeInfo.GetParameters();
            if (invokeInfo.ReturnType == typeof(void))//处理Action类型
            {
                switch (pinfos.Length)
                {
                    // A delegate with no parameters and no return value has nothing to close over,
                    // so Action0 is the only non-generic bridge.
                    case 0: delebridgetype = typeof(Action0); break;
                    // The generic bridge is closed over the exact Invoke parameter types, so the
                    // lambda signature matches deletype and CreateDelegate can bind it.
                    case 1: delebridgetype = typeof(Action1<>).MakeGenericType(pinfos[0].ParameterType); break;
                    case 2: delebridgetype = typeof(Action2<,>).MakeGenericType(pinfos[0].ParameterType, pinfos[1].ParameterType); break;
                    case 3: delebridgetype = typeof(Action3<,,>).MakeGenericType(pinfos[0].ParameterType, pinfos[1].ParameterType, pinfos[2].ParameterType); break;
                    case 4: delebridgetype = typeof(Action4<,,,>).MakeGenericType(pinfos[0].ParameterType, pinfos[1].ParameterType, pinfos[2].ParameterType, pinfos[3].ParameterType); break;
                    // Only delegates with 0 to 4 parameters can be built this way; more throws
                    // unless a bridge was registered earlier.
                    default: throw new NotSupportedException("还没有支持这么多参数的委托");
                }
            }
            else//处理Func类型
            {
                switch (pinfos.Length)
                {
                    // Func bridges take the return type as their first generic argument. A
                    // delegate with bool Invoke(string) therefore becomes Func1<bool, string>.
                    case 0: delebridgetype = typeof(Func0<>).MakeGenericType(invokeInfo.ReturnType); break;
                    case 1: delebridgetype = typeof(Func1<,>).MakeGenericType(invokeInfo.ReturnType, pinfos[0].ParameterType); break;
                    case 2: delebridgetype = typeof(Func2<,,>).MakeGenericType(invokeInfo.ReturnType, pinfos[0].ParameterType, pinfos[1].ParameterType); break;
                    case 3: delebridgetype = typeof(Func3<,,,>).MakeGenericType(invokeInfo.ReturnType, pinfos[0].ParameterType, pinfos[1].ParameterType, pinfos[2].ParameterType); break;
                    case 4: delebridgetype = typeof(Func4<,,,,>).MakeGenericType(invokeInfo.ReturnType, pinfos[0].ParameterType, pinfos[1].ParameterType, pinfos[2].ParameterType, pinfos[3].ParameterType); break;
                    default: throw new NotSupportedException("还没有支持这么多参数的委托");
                }
            }

            // A bridge holds no per-call state; env, self and method are passed to Create, so one
            // bridge per delegate type can be shared.
            bridge = Helper.ActivatorCreateInstance(delebridgetype) as IBridge;
            // Registration is keyed only by deletype, so this bridge later serves every method and
            // receiver bound to a delegate of that type.
            Env.AddBridge(deletype, bridge);
            return bridge.Create(deletype, method.declareType.env, self, method);
        }

        /// <summary>
        /// Makes a delegate of deletype that, when invoked, runs method through env on self.
        /// </summary>
        public interface IBridge
        {
            /// <summary>
            /// self is already null when method is static; env is the environment whose Call runs
            /// method.
            /// </summary>
            Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method);
        }

        #region Action
        class Action0 : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                // The lambda captures env, method and self; its target and method are rebound to
                // deletype, which has the same signature.
                var b = new Bridge(() =>
                   {
                       // There are no parameters, so the argument array is null here. The other
                       // bridges pass an array whose length equals their parameter count.
                       env.Call(method, self, null);
                   });
                // Rebinding the lambda's target and method gives a delegate of exactly deletype,
                // which invokes the lambda directly rather than wrapping the Bridge instance.
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }


            /// <summary>
            /// This delegate type exists only to give the lambda a concrete signature; the Bridge
            /// instance itself is dropped once its Target and Method are read.
            /// </summary>
            delegate void Bridge();
        }

        class Action1<T1> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1) =>
                     {
                         // Each invocation allocates a new object array holding the arguments in
                         // declaration order. Value-type arguments are boxed, and none is
                         // converted before env.Call.
                         env.Call(method, self, new object[] { p1 });
                     });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate void Bridge(T1 p1);
        }

        class Action2<T1, T2> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2) =>
                    {
                        env.Call(method, self, new object[] { p1, p2 });
                    });
                // As in Action1, the delegate returned is of deletype, not of the private Bridge
                // type.
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate void Bridge(T1 p1, T2 p2);
        }

        class Action3<T1, T2, T3> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2, T3 p3) =>
                     {
                         env.Call(method, self, new object[] { p1, p2, p3 });
                     });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate void Bridge(T1 p1, T2 p2, T3 p3);
        }

        /// <summary>
        /// Four parameters is the widest Action bridge; it matches case 4 of the void-return switch
        /// in MakeDelegate.
        /// </summary>
        class Action4<T1, T2, T3, T4> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2, T3 p3, T4 p4) =>
                {
                    env.Call(method, self, new object[] { p1, p2, p3, p4 });
                });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate void Bridge(T1 p1, T2 p2, T3 p3, T4 p4);
        }
        #endregion

        #region Func
        class Func0<TRet> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge(() =>
                    {
                        var ret = env.Call(method, self, null);
                        // The script result is converted to a host value of TRet before the cast;
                        // a value that cannot be converted throws InvalidCastException at call
                        // time.
                        return (TRet)Helper.ToSystemObj(env, ret, typeof(TRet));
                    });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            /// <summary>
            /// The return type is TRet, the Invoke return type of deletype, so the converted and
            /// cast script result is returned to the host caller unchanged.
            /// </summary>
            delegate TRet Bridge();
        }

        class Func1<TRet, T1> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1) =>
                    {
                        var ret = env.Call(method, self, new object[] { p1 });
                        // The target type handed to ToSystemObj is the closed TRet, so a script
                        // int enum or CuaInstance result becomes the host type the delegate
                        // declares.
                        return (TRet)Helper.ToSystemObj(env, ret, typeof(TRet));
                    });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate TRet Bridge(T1 p1);
        }

        class Func2<TRet, T1, T2> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2) =>
                    {
                        var ret = env.Call(method, self, new object[] { p1, p2 });
                        return (TRet)Helper.ToSystemObj(env, ret, typeof(TRet));
                    });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate TRet Bridge(T1 p1, T2 p2);
        }

        class Func3<TRet, T1, T2, T3> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2, T3 p3) =>
                    {
                        var ret = env.Call(method, self, new object[] { p1, p2, p3 });
                        return (TRet)Helper.ToSystemObj(env, ret, typeof(TRet));
                    });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate TRet Bridge(T1 p1, T2 p2, T3 p3);
        }

        /// <summary>
        /// Func4 carries five generic arguments, TRet first and then four parameter types, matching
        /// case 4 of the Func switch in MakeDelegate.
        /// </summary>
        class Func4<TRet, T1, T2, T3, T4> : IBridge
        {
            public Delegate Create(Type deletype, Env env, CuaInstance self, IMethod method)
            {
                var b = new Bridge((T1 p1, T2 p2, T3 p3, T4 p4) =>
                    {
                        var ret = env.Call(method, self, new object[] { p1, p2, p3, p4 });
                        // The conversion runs on every call, so a script method whose result
                        // cannot be turned into TRet fails only when the delegate is invoked, not
                        // when it is made.
                        return (TRet)Helper.ToSystemObj(env, ret, typeof(TRet));
                    });
                return Delegate.CreateDelegate(deletype, b.Target, b.Method);
            }

            delegate TRet Bridge(T1 p1, T2 p2, T3 p3, T4 p4);
        }
        #endregion
    }
}

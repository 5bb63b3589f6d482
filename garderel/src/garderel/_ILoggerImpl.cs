/*
 * Routes Util.ILogger calls into a script object run by the VM. Create binds the script instance
 * and, once per VM type, looks up the script method for each log level, storing it in a static
 * cache keyed by type and method name. Each level method then finds its cached script method
 * through its own reflected name. It calls that method through the type's environment with the
 * instance, the message and the exception. Create must run before any logging call, since the
 * calls read inst and the cache entry for its type.
 */
using System;
using System.Reflection;
using VM;
using Util;
using Helper = VM.Helper;

namespace garderel {
    internal class _ILoggerImpl : ILogger, ICrosserBridge {
        /// <summary>
        /// The cache is static, so every bridge object of the same VM type shares one set of
        /// lookups.
        /// </summary>
        private static _MethodCache cache = new _MethodCache();

        private VM.CuaInstance inst;

        /// <summary>
        /// The five log levels are resolved one after another; each tries the plain name first,
        /// then the explicit Util.ILogger name.
        /// </summary>
        public void Create(VM.CuaInstance inst) {
            this.inst = inst;
            // Later instances of a type already cached only keep their instance and skip the
            // lookups.
            if(cache.Cached(inst.type))	return;
            // The C# method's parameters, converted for the type's environment, form the signature
            // the script method has to match.
            var m0 = GetType().GetMethod("Debug", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt0 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m0), gargs = Helper.NullTypes };
            var cm0 = CuaEntry.CuaMethod(inst.type, "Debug", mt0);
            // If the plain name is not found, the interface-qualified name is tried instead.
            if(cm0 == null) cm0 = CuaEntry.CuaMethod(inst.type, "Util.ILogger.Debug", mt0);
            // When neither name is found, null is cached, and the matching level method later
            // passes that null to Call.
            cache.Add(inst.type, m0, cm0);
            var m1 = GetType().GetMethod("Info", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt1 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m1), gargs = Helper.NullTypes };
            var cm1 = CuaEntry.CuaMethod(inst.type, "Info", mt1);
            if(cm1 == null) cm1 = CuaEntry.CuaMethod(inst.type, "Util.ILogger.Info", mt1);
            cache.Add(inst.type, m1, cm1);
            var m2 = GetType().GetMethod("Warn", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt2 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m2), gargs = Helper.NullTypes };
            var cm2 = CuaEntry.CuaMethod(inst.type, "Warn", mt2);
            if(cm2 == null) cm2 = CuaEntry.CuaMethod(inst.type, "Util.ILogger.Warn", mt2);
            cache.Add(inst.type, m2, cm2);
            var m3 = GetType().GetMethod("Error", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt3 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m3), gargs = Helper.NullTypes };
            var cm3 = CuaEntry.CuaMethod(inst.type, "Error", mt3);
            if(cm3 == null) cm3 = CuaEntry.CuaMethod(inst.type, "Util.ILogger.Error", mt3);
            cache.Add(inst.type, m3, cm3);
            var m4 = GetType().GetMethod("Fatal", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt4 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m4), gargs = Helper.NullTypes };
            var cm4 = CuaEntry.CuaMethod(inst.type, "Fatal", mt4);
            if(cm4 == null) cm4 = CuaEntry.CuaMethod(inst.type, "Util.ILogger.Fatal", mt4);
            cache.Add(inst.type, m4, cm4);
        }
        /// <summary>
        /// Each level passes msg and e straight through to the script method cached under the same
        /// name.
        /// </summary>
        public void Debug(string msg, Exception e) {
            // GetCurrentMethod gives this method, whose name Debug is the key Create cached under.
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            // The result of Call is discarded, since the logger methods return nothing.
            inst.type.env.Call(m0, inst, msg, e);
        }
        public void Info(string msg, Exception e) {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, msg, e);
        }
        public void Warn(string msg, Exception e) {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, msg, e);
        }
        public void Error(string msg, Exception e) {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, msg, e);
        }
        public void Fatal(string msg, Exception e) {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, msg, e);
        }
    }
}

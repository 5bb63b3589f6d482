/*
 * Exposes a VM instance as IYieldInstruction. The first Create for a script type resolves the
 * script's get_done, by plain or explicit interface name, and each read of done then calls it
 * through the cache.
 */
using System;
using System.Reflection;
using VM;
using Util;
using Helper = VM.Helper;

namespace garderel {
    internal class _IYieldInstructionImpl : IYieldInstruction, ICrosserBridge {
        private static _MethodCache cache = new _MethodCache();

        private VM.CuaInstance inst;

        public void Create(VM.CuaInstance inst) {
            this.inst = inst;
            if(cache.Cached(inst.type))	return;
            var m0 = GetType().GetMethod("get_done", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt0 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m0), gargs = Helper.NullTypes };
            var cm0 = CuaEntry.CuaMethod(inst.type, "get_done", mt0);
            if(cm0 == null) cm0 = CuaEntry.CuaMethod(inst.type, "Util.IYieldInstruction.get_done", mt0);
            cache.Add(inst.type, m0, cm0);
        }
        public bool done {
            get {
                var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
                object done0 = inst.type.env.Call(m0, inst, null);
                // The VM returns an object, so Convert.ToBoolean turns the result into a bool.
                return Convert.ToBoolean (done0); 
            }
            set {
                var m1 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
                inst.type.env.Call(m1, inst, value);
            }
        }
    }
}

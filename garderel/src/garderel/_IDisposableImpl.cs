/*
 * Lets host code call Dispose on an object living in the VM. The first Create for a script type
 * maps this class's Dispose to the script's Dispose, or to its explicit interface form, in a
 * class-wide cache; Dispose looks that mapping up by name and calls it on the instance.
 */
using System;
using System.Reflection;
using VM;

namespace garderel {
    internal class _IDisposableImpl : IDisposable, ICrosserBridge {
        private static _MethodCache cache = new _MethodCache();

        private VM.CuaInstance inst;

        public void Create(VM.CuaInstance inst) {
            this.inst = inst;
            if(cache.Cached(inst.type))	return;
            var m0 = GetType().GetMethod("Dispose", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt0 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m0), gargs = Helper.NullTypes };
            var cm0 = CuaEntry.CuaMethod(inst.type, "Dispose", mt0);
            if(cm0 == null) cm0 = CuaEntry.CuaMethod(inst.type, "System.IDisposable.Dispose", mt0);
            cache.Add(inst.type, m0, cm0);
        }

        public void Dispose() {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, null);
        }
    }
}

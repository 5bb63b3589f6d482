/*
 * Exposes a VM instance as IEnumerable. The first Create for a script type resolves the script's
 * GetEnumerator, trying the plain name and then the explicit interface name, into a cache shared
 * by every instance of this class.
 */
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using VM;

namespace garderel {
    internal class _IEnumerableImpl : IEnumerable, ICrosserBridge {
        private static _MethodCache cache = new _MethodCache();

        private VM.CuaInstance inst;

        public void Create(VM.CuaInstance inst) {
            this.inst = inst;
            if(cache.Cached(inst.type))	return;
            var m0 = GetType().GetMethod("GetEnumerator", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt0 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m0), gargs = Helper.NullTypes };
            var cm0 = CuaEntry.CuaMethod(inst.type, "GetEnumerator", mt0);
            if(cm0 == null) cm0 = CuaEntry.CuaMethod(inst.type, "System.Collections.IEnumerable.GetEnumerator", mt0);
            cache.Add(inst.type, m0, cm0);
        }
        public IEnumerator GetEnumerator() {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            object GetEnumerator0 = inst.type.env.Call(m0, inst, null);
            // The script's result is converted for IEnumerable.GetEnumerator, and the as cast
            // yields null when the converted value is not an IEnumerator.
            return CrossBridgeImpl.Conv(typeof(IEnumerable), "GetEnumerator", GetEnumerator0) as IEnumerator; 
        }
    }
}

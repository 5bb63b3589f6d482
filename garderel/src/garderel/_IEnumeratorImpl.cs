/*
 * Exposes a VM instance as IEnumerator. The first Create for a script type resolves MoveNext,
 * get_Current and Reset, each by plain name or explicit interface name, into a cache shared by
 * every instance of this class; later instances only store their VM object. Each member finds its
 * script method by the name of the running host method and calls it on the instance.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using VM;

namespace garderel {
    internal class _IEnumeratorImpl : IEnumerator, ICrosserBridge {
        private static _MethodCache cache = new _MethodCache();

        private VM.CuaInstance inst;

        public void Create(VM.CuaInstance inst) {
            this.inst = inst;
            if(cache.Cached(inst.type))	return;
            var m0 = GetType().GetMethod("MoveNext", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt0 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m0), gargs = Helper.NullTypes };
            var cm0 = CuaEntry.CuaMethod(inst.type, "MoveNext", mt0);
            if(cm0 == null) cm0 = CuaEntry.CuaMethod(inst.type, "System.Collections.IEnumerator.MoveNext", mt0);
            cache.Add(inst.type, m0, cm0);
            var m1 = GetType().GetMethod("get_Current", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt1 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m1), gargs = Helper.NullTypes };
            var cm1 = CuaEntry.CuaMethod(inst.type, "get_Current", mt1);
            if(cm1 == null) cm1 = CuaEntry.CuaMethod(inst.type, "System.Collections.IEnumerator.get_Current", mt1);
            cache.Add(inst.type, m1, cm1);
            var m2 = GetType().GetMethod("Reset", BindingFlags.NonPublic | BindingFlags.Public|	BindingFlags.Instance);
            var mt2 = new MethodTypes() { returnType = null, args = Helper.MakeParameters(inst.type.env, m2), gargs = Helper.NullTypes };
            var cm2 = CuaEntry.CuaMethod(inst.type, "Reset", mt2);
            if(cm2 == null) cm2 = CuaEntry.CuaMethod(inst.type, "System.Collections.IEnumerator.Reset", mt2);
            cache.Add(inst.type, m2, cm2);
        }
        public object Current {
            get {
                // Inside the getter, GetCurrentMethod names get_Current, which matches the cached
                // key.
                var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
                object Current0 = inst.type.env.Call(m0, inst, null);
                return CrossBridgeImpl.Conv(typeof(IEnumerator), "Current", Current0);
            }
            set {
                var m1 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
                inst.type.env.Call(m1, inst, value);
            }
        }
        public bool MoveNext() {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            object MoveNext0 = inst.type.env.Call(m0, inst, null);
            // The VM returns an object, so Convert.ToBoolean turns the result into a bool.
            return Convert.ToBoolean (MoveNext0); 
        }
        public void Reset() {
            var m0 = cache.Find(inst.type, MethodBase.GetCurrentMethod());
            inst.type.env.Call(m0, inst, null);
        }
    }
}

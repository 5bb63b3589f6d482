/*
 * Lets host code use script objects run by the VM through ordinary C# interfaces and one base
 * class: serialization, auto-release, module lifecycle, game events, protocol handling and
 * factories, action states, loading frames, touch input and list sizing. Each adapter receives its
 * script instance in Create and, for every forwarding member, resolves a script method by its
 * plain name first and by its interface-qualified name second. It stores each pairing in a static
 * per-class cache keyed by the script type. A forwarded call finds its own entry through
 * GetCurrentMethod and passes its arguments to the environment's Call, boxed in an object array,
 * or null when there are none. Members that return a value pass the raw result through
 * CrossBridgeImpl.Conv before casting. Create must run before any forwarded member, because those
 * members read the inst field.
 */
using DG.Tweening;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace garderel {
// interface cross _ISerializableImpl
internal class _ISerializableImpl : Util.ISerializable, VM.ICrosserBridge {
	/// <summary>
	/// The script object that calls are forwarded to. It stays null until Create runs, so calling
	/// Write or Read first throws a NullReferenceException when inst.type is read.
	/// </summary>
	private VM.CuaInstance inst;
	/// <summary>
	/// The method lookups below run once per script type, not once per adapter. A second adapter
	/// for the same script type stores its instance and then takes the early return, reusing the
	/// entries already in the shared static cache.
	/// </summary>
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// The inst assignment must stay above this check, so an adapter whose script type is
		// already cached still records its own target before returning.
		if (cache.Cached(inst.type)) return;
		// for Util.ISerializable
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("Write", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// MakeParameters builds the VM-side parameter list from the reflected C# signature, so the
		// script method is looked up with the same argument list, here a single Util.IStream.
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		// The plain name matches a script class that declares Write directly.
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "Write", type1);
		// Only when the plain-name lookup yields null is the interface-qualified name tried. If
		// both lookups yield null, that null is still added to the cache.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "Util.ISerializable.Write", type1);
		// The key is the script type plus this class's MethodInfo. Write later finds the entry
		// through GetCurrentMethod, so both sides must refer to the same reflected method.
		cache.Add(inst.type, methodInfo1, m1);
		// for Util.ISerializable
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("Read", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Same parameter-list construction for Read, which also takes one Util.IStream.
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "Read", type2);
		// Same two-step lookup as for Write.
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "Util.ISerializable.Read", type2);
		cache.Add(inst.type, methodInfo2, m2);
	}
	// for Util.ISerializable
	public void Write(Util.IStream bs) {
		// GetCurrentMethod identifies which member is running, so the same lookup line works in
		// every forwarding member without a hard-coded name.
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The stream is the only element of the argument array. The value returned by Call is
		// discarded because Write returns nothing.
		inst.type.env.Call(methodInfo, inst, new object[] { bs });
	}
	// for Util.ISerializable
	public void Read(Util.IStream bs) {
		// Resolves Read's own cache entry rather than Write's, even though the body is identical.
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		inst.type.env.Call(methodInfo, inst, new object[] { bs });
	}
	/// <summary>
	/// Static, so one cache is shared by every _ISerializableImpl object. Entries for different
	/// script types stay apart through the inst.type part of the key.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _AutoReleaseImpl
internal class _AutoReleaseImpl : Util.AutoRelease, VM.ICrosserBridge {
	/// <summary>
	/// Target script instance, set by Create; UnInitialize depends on it being set first.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// Returns early when this script type's single entry was already registered by an earlier
		// adapter.
		if (cache.Cached(inst.type)) return;
		// for Util.AutoRelease
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("UnInitialize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "UnInitialize", type1);
		// Fallback to the qualified name Util.AutoRelease.UnInitialize when no plain UnInitialize
		// is found.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "Util.AutoRelease.UnInitialize", type1);
		cache.Add(inst.type, methodInfo1, m1);
	}
	// for Util.AutoRelease
	public override void UnInitialize() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Parameterless members pass null instead of an empty array as the argument list.
		inst.type.env.Call(methodInfo, inst, null);
	}
	/// <summary>
	/// Separate from the other adapters' caches; each adapter class declares its own static
	/// instance.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IModuleImpl
internal class _IModuleImpl : IModule, VM.ICrosserBridge {
	/// <summary>
	/// Instance whose four lifecycle methods receive the forwarded calls.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// All four lookups below are skipped together, so a script type is registered either fully
		// by its first adapter or not at all here.
		if (cache.Cached(inst.type)) return;
		// for garderel.IModule
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("OnLogin", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// None of the four lifecycle members take parameters, so the parameter list built here is
		// derived from an empty signature.
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "OnLogin", type1);
		// The fallback uses the namespace-qualified name garderel.IModule, matching how the
		// interface is declared.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IModule.OnLogin", type1);
		// Stored under this adapter's OnLogin MethodInfo, which later lets OnLogin find this
		// entry.
		cache.Add(inst.type, methodInfo1, m1);
		// for garderel.IModule
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("OnLogout", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "OnLogout", type2);
		// The same plain-then-qualified order is used for OnLogout.
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IModule.OnLogout", type2);
		cache.Add(inst.type, methodInfo2, m2);
		// for garderel.IModule
		System.Reflection.MethodInfo methodInfo3 = GetType().GetMethod("OnMainEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type3 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo3), gargs = VM.Helper.NullTypes };
		var m3 = VM.CuaEntry.CuaMethod(inst.type, "OnMainEnter", type3);
		// The same order again for OnMainEnter.
		if (m3 == null) m3 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IModule.OnMainEnter", type3);
		cache.Add(inst.type, methodInfo3, m3);
		// for garderel.IModule
		System.Reflection.MethodInfo methodInfo4 = GetType().GetMethod("OnMainExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type4 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo4), gargs = VM.Helper.NullTypes };
		var m4 = VM.CuaEntry.CuaMethod(inst.type, "OnMainExit", type4);
		// The same order again for OnMainExit.
		if (m4 == null) m4 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IModule.OnMainExit", type4);
		cache.Add(inst.type, methodInfo4, m4);
	}
	// for garderel.IModule
	public void OnLogin() {
		// The lookup uses inst.type, so two adapters wrapping different script types reach
		// different script methods from this same line.
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The call runs on the script instance stored in Create; no arguments are passed.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for garderel.IModule
	public void OnLogout() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnLogout without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for garderel.IModule
	public void OnMainEnter() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnMainEnter without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for garderel.IModule
	public void OnMainExit() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnMainExit without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	/// <summary>
	/// One cache per adapter class, shared by all instances of _IModuleImpl.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IGameEventImpl
internal class _IGameEventImpl : IGameEvent, VM.ICrosserBridge {
	/// <summary>
	/// Target instance for the two game events.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// Both game-event lookups are skipped when this script type is already registered.
		if (cache.Cached(inst.type)) return;
		// for garderel.IGameEvent
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("OnStartGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "OnStartGame", type1);
		// The qualified fallback carries the garderel namespace, as the IModule lookups do.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IGameEvent.OnStartGame", type1);
		cache.Add(inst.type, methodInfo1, m1);
		// for garderel.IGameEvent
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("OnStopGame", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "OnStopGame", type2);
		// The same fallback for OnStopGame.
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "garderel.IGameEvent.OnStopGame", type2);
		cache.Add(inst.type, methodInfo2, m2);
	}
	// for garderel.IGameEvent
	public void OnStartGame() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnStartGame without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for garderel.IGameEvent
	public void OnStopGame() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnStopGame without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	/// <summary>
	/// Shared by every _IGameEventImpl object and keyed by script type.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IProtoImpl
internal class _IProtoImpl : Net.IProto, VM.ICrosserBridge {
	/// <summary>
	/// Target instance for Process.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// A single entry per script type; it is skipped when already present.
		if (cache.Cached(inst.type)) return;
		// for Net.IProto
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("Process", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "Process", type1);
		// The fallback uses the Net.IProto prefix, the namespace of the implemented interface.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "Net.IProto.Process", type1);
		cache.Add(inst.type, methodInfo1, m1);
	}
	// for Net.IProto
	public void Process() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards Process without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	/// <summary>
	/// Cache shared across all _IProtoImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IProtoFactoryImpl
internal class _IProtoFactoryImpl : Net.IProtoFactory, VM.ICrosserBridge {
	/// <summary>
	/// Target instance that allocates, frees, decodes and encodes protocol objects.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// All four factory entries are registered together on the first adapter for a script type.
		if (cache.Cached(inst.type)) return;
		// for Net.IProtoFactory
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("Alloc", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// The argument list is derived from Alloc's single Int32 parameter.
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "Alloc", type1);
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "Net.IProtoFactory.Alloc", type1);
		cache.Add(inst.type, methodInfo1, m1);
		// for Net.IProtoFactory
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("Free", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Free's list holds one System.Object parameter.
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "Free", type2);
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "Net.IProtoFactory.Free", type2);
		cache.Add(inst.type, methodInfo2, m2);
		// for Net.IProtoFactory
		System.Reflection.MethodInfo methodInfo3 = GetType().GetMethod("Decode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Decode's list holds one Util.IStream parameter.
		var type3 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo3), gargs = VM.Helper.NullTypes };
		var m3 = VM.CuaEntry.CuaMethod(inst.type, "Decode", type3);
		if (m3 == null) m3 = VM.CuaEntry.CuaMethod(inst.type, "Net.IProtoFactory.Decode", type3);
		cache.Add(inst.type, methodInfo3, m3);
		// for Net.IProtoFactory
		System.Reflection.MethodInfo methodInfo4 = GetType().GetMethod("Encode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Encode's list holds two parameters, an object and a Util.IStream, in that order.
		var type4 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo4), gargs = VM.Helper.NullTypes };
		var m4 = VM.CuaEntry.CuaMethod(inst.type, "Encode", type4);
		if (m4 == null) m4 = VM.CuaEntry.CuaMethod(inst.type, "Net.IProtoFactory.Encode", type4);
		cache.Add(inst.type, methodInfo4, m4);
	}
	// for Net.IProtoFactory
	public System.Object Alloc(System.Int32 pId) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The integer id is boxed into the argument array. The script's return value comes back as
		// a raw VM value.
		var result = inst.type.env.Call(methodInfo, inst, new object[] { pId });
		// Conv receives the interface type and member name alongside the raw result and converts
		// it to a host value before it is returned as an object.
		return (System.Object)CrossBridgeImpl.Conv(typeof(Net.IProtoFactory), "Alloc", result);
	}
	// for Net.IProtoFactory
	public void Free(System.Object proto) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The proto object is passed through unchanged, and nothing is returned.
		inst.type.env.Call(methodInfo, inst, new object[] { proto });
	}
	// for Net.IProtoFactory
	public System.Object Decode(Util.IStream ms) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The stream is forwarded to the script's Decode, and its raw result is kept for
		// conversion.
		var result = inst.type.env.Call(methodInfo, inst, new object[] { ms });
		// Converted the same way as Alloc's result, under the name Decode.
		return (System.Object)CrossBridgeImpl.Conv(typeof(Net.IProtoFactory), "Decode", result);
	}
	// for Net.IProtoFactory
	public void Encode(System.Object proto, Util.IStream ms) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The arguments stay in signature order, proto then ms, matching the parameter list built
		// for Encode in Create.
		inst.type.env.Call(methodInfo, inst, new object[] { proto, ms });
	}
	/// <summary>
	/// Cache shared across all _IProtoFactoryImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IActionStateImpl
internal class _IActionStateImpl : IActionState, VM.ICrosserBridge {
	/// <summary>
	/// Target instance for the five state callbacks.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// Skips all five lookups once this script type is registered.
		if (cache.Cached(inst.type)) return;
		// for IActionState
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("Enter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "Enter", type1);
		// This fallback name has no namespace prefix, unlike the garderel.* interfaces, so it
		// matches the interface as declared.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "IActionState.Enter", type1);
		cache.Add(inst.type, methodInfo1, m1);
		// for IActionState
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("Leave", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "Leave", type2);
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "IActionState.Leave", type2);
		cache.Add(inst.type, methodInfo2, m2);
		// for IActionState
		System.Reflection.MethodInfo methodInfo3 = GetType().GetMethod("SubEnter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// The parameter list for SubEnter is built from its single Int32.
		var type3 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo3), gargs = VM.Helper.NullTypes };
		var m3 = VM.CuaEntry.CuaMethod(inst.type, "SubEnter", type3);
		if (m3 == null) m3 = VM.CuaEntry.CuaMethod(inst.type, "IActionState.SubEnter", type3);
		cache.Add(inst.type, methodInfo3, m3);
		// for IActionState
		System.Reflection.MethodInfo methodInfo4 = GetType().GetMethod("SubLeave", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type4 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo4), gargs = VM.Helper.NullTypes };
		var m4 = VM.CuaEntry.CuaMethod(inst.type, "SubLeave", type4);
		// The same unprefixed fallback for SubLeave.
		if (m4 == null) m4 = VM.CuaEntry.CuaMethod(inst.type, "IActionState.SubLeave", type4);
		cache.Add(inst.type, methodInfo4, m4);
		// for IActionState
		System.Reflection.MethodInfo methodInfo5 = GetType().GetMethod("SubDone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type5 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo5), gargs = VM.Helper.NullTypes };
		var m5 = VM.CuaEntry.CuaMethod(inst.type, "SubDone", type5);
		// The same unprefixed fallback for SubDone.
		if (m5 == null) m5 = VM.CuaEntry.CuaMethod(inst.type, "IActionState.SubDone", type5);
		cache.Add(inst.type, methodInfo5, m5);
	}
	// for IActionState
	public void Enter() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Enter and Leave take no arguments and pass null.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for IActionState
	public void Leave() {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards Leave without arguments.
		inst.type.env.Call(methodInfo, inst, null);
	}
	// for IActionState
	public void SubEnter(System.Int32 value) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The int is boxed into the array. For example, SubEnter(3) sends an object array whose
		// single element is a boxed Int32 with value 3.
		inst.type.env.Call(methodInfo, inst, new object[] { value });
	}
	// for IActionState
	public void SubLeave(System.Int32 value) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards SubLeave's value in the same boxed form.
		inst.type.env.Call(methodInfo, inst, new object[] { value });
	}
	// for IActionState
	public void SubDone(System.Int32 value) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards SubDone's value in the same boxed form.
		inst.type.env.Call(methodInfo, inst, new object[] { value });
	}
	/// <summary>
	/// Cache shared across all _IActionStateImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _ILoadingFrameImpl
internal class _ILoadingFrameImpl : ILoadingFrame, VM.ICrosserBridge {
	/// <summary>
	/// Target instance for HideAtTime.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// One entry per script type, registered on first use.
		if (cache.Cached(inst.type)) return;
		// for garderel.ILoadingFrame
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("HideAtTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "HideAtTime", type1);
		// The qualified fallback carries the garderel namespace.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "garderel.ILoadingFrame.HideAtTime", type1);
		cache.Add(inst.type, methodInfo1, m1);
	}
	// for garderel.ILoadingFrame
	public void HideAtTime(System.Single time) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The float is boxed as a Single. For example, HideAtTime(0.5f) sends a one-element array
		// holding 0.5f.
		inst.type.env.Call(methodInfo, inst, new object[] { time });
	}
	/// <summary>
	/// Cache shared across all _ILoadingFrameImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _ITouchMessageImpl
internal class _ITouchMessageImpl : ITouchMessage, VM.ICrosserBridge {
	/// <summary>
	/// Target instance that receives the eight pointer callbacks.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// The eight lookups below run only for the first adapter of each script type.
		if (cache.Cached(inst.type)) return;
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("OnPointerClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		// Each pointer member takes one PointerEventData, so every parameter list built below has
		// that same single type.
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "OnPointerClick", type1);
		// The fallback name has no namespace prefix, as with IActionState.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnPointerClick", type1);
		cache.Add(inst.type, methodInfo1, m1);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo2 = GetType().GetMethod("OnPointerDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type2 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo2), gargs = VM.Helper.NullTypes };
		var m2 = VM.CuaEntry.CuaMethod(inst.type, "OnPointerDown", type2);
		if (m2 == null) m2 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnPointerDown", type2);
		cache.Add(inst.type, methodInfo2, m2);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo3 = GetType().GetMethod("OnPointerUp", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type3 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo3), gargs = VM.Helper.NullTypes };
		var m3 = VM.CuaEntry.CuaMethod(inst.type, "OnPointerUp", type3);
		if (m3 == null) m3 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnPointerUp", type3);
		cache.Add(inst.type, methodInfo3, m3);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo4 = GetType().GetMethod("OnPointerExit", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type4 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo4), gargs = VM.Helper.NullTypes };
		var m4 = VM.CuaEntry.CuaMethod(inst.type, "OnPointerExit", type4);
		if (m4 == null) m4 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnPointerExit", type4);
		cache.Add(inst.type, methodInfo4, m4);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo5 = GetType().GetMethod("OnBeginDrag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type5 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo5), gargs = VM.Helper.NullTypes };
		var m5 = VM.CuaEntry.CuaMethod(inst.type, "OnBeginDrag", type5);
		if (m5 == null) m5 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnBeginDrag", type5);
		cache.Add(inst.type, methodInfo5, m5);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo6 = GetType().GetMethod("OnDrag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type6 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo6), gargs = VM.Helper.NullTypes };
		var m6 = VM.CuaEntry.CuaMethod(inst.type, "OnDrag", type6);
		if (m6 == null) m6 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnDrag", type6);
		cache.Add(inst.type, methodInfo6, m6);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo7 = GetType().GetMethod("OnEndDrag", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type7 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo7), gargs = VM.Helper.NullTypes };
		var m7 = VM.CuaEntry.CuaMethod(inst.type, "OnEndDrag", type7);
		if (m7 == null) m7 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnEndDrag", type7);
		cache.Add(inst.type, methodInfo7, m7);
		// for ITouchMessage
		System.Reflection.MethodInfo methodInfo8 = GetType().GetMethod("OnStationary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type8 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo8), gargs = VM.Helper.NullTypes };
		var m8 = VM.CuaEntry.CuaMethod(inst.type, "OnStationary", type8);
		if (m8 == null) m8 = VM.CuaEntry.CuaMethod(inst.type, "ITouchMessage.OnStationary", type8);
		// The last of the eight entries; each forwarding member below has exactly one matching
		// entry.
		cache.Add(inst.type, methodInfo8, m8);
	}
	// for ITouchMessage
	public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The Unity event data object is forwarded unchanged as the only argument.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnPointerDown's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnPointerUp's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnPointerExit's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnBeginDrag's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnDrag's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// Forwards OnEndDrag's event data unchanged.
		inst.type.env.Call(methodInfo, inst, new object[] { eventData });
	}
	// for ITouchMessage
	public void OnStationary(UnityEngine.EventSystems.PointerEventData ev) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The parameter is named ev instead of eventData, but it is forwarded in the same
		// single-element array.
		inst.type.env.Call(methodInfo, inst, new object[] { ev });
	}
	/// <summary>
	/// Cache shared across all _ITouchMessageImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
// interface cross _IListRectableImpl
internal class _IListRectableImpl : IListRectable, VM.ICrosserBridge {
	/// <summary>
	/// Target instance that reports the size for a given index.
	/// </summary>
	private VM.CuaInstance inst;
	public void Create(VM.CuaInstance inst) {
		// save inst
		this.inst = inst;
		// One entry per script type, skipped on later adapters.
		if (cache.Cached(inst.type)) return;
		// for IListRectable
		System.Reflection.MethodInfo methodInfo1 = GetType().GetMethod("Size", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
		var type1 = new VM.MethodTypes() { returnType = null, args = VM.Helper.MakeParameters(inst.type.env, methodInfo1), gargs = VM.Helper.NullTypes };
		var m1 = VM.CuaEntry.CuaMethod(inst.type, "Size", type1);
		// Unprefixed fallback name, matching how IListRectable is named here.
		if (m1 == null) m1 = VM.CuaEntry.CuaMethod(inst.type, "IListRectable.Size", type1);
		cache.Add(inst.type, methodInfo1, m1);
	}
	// for IListRectable
	public UnityEngine.Vector2 Size(System.Int32 index) {
		VM.IMethod methodInfo = cache.Find(inst.type, System.Reflection.MethodBase.GetCurrentMethod());
		// The index is boxed and passed to the script, and the raw result is kept.
		var result = inst.type.env.Call(methodInfo, inst, new object[] { index });
		// Vector2 is a value type, so this cast unboxes. Conv must therefore return a boxed
		// Vector2; a null result would throw a NullReferenceException here.
		return (UnityEngine.Vector2)CrossBridgeImpl.Conv(typeof(IListRectable), "Size", result);
	}
	/// <summary>
	/// Cache shared across all _IListRectableImpl objects.
	/// </summary>
	static _MethodCache cache = new _MethodCache();
}
}

/*
 * Registers, with Env, an implementation type for each of a fixed set of interfaces, and keeps a
 * list of conversions keyed by a type and a method name. Conv applies the first conversion whose
 * type and method both match and otherwise returns the source object unchanged, so a conversion
 * only takes effect once Reg has added it.
 */
using System;
using System.Collections.Generic;
using Net;
using UnityEngine;
using Util;
using VM;

namespace garderel {
	public class CrossBridgeImpl {
		static public void Reg() {
			Env.RegCrosser (typeof(IDisposable)       , typeof(_IDisposableImpl));
			Env.RegCrosser (typeof(System.Collections.IEnumerator)  , typeof(_IEnumeratorImpl));
			Env.RegCrosser (typeof(System.Collections.IEnumerable) , typeof(_IEnumerableImpl));
			Env.RegCrosser (typeof(Util.ILogger)      , typeof(_ILoggerImpl));
			Env.RegCrosser (typeof(IYieldInstruction) , typeof(_IYieldInstructionImpl));
			Env.RegCrosser (typeof(Util.ISerializable), typeof(_ISerializableImpl));
			
			Env.RegCrosser (typeof(AutoRelease)       , typeof(_AutoReleaseImpl));
			Env.RegCrosser (typeof(IModule)           , typeof(_IModuleImpl));
			Env.RegCrosser (typeof(IGameEvent)        , typeof(_IGameEventImpl));
			Env.RegCrosser (typeof(IProto)            , typeof(_IProtoImpl));
			Env.RegCrosser (typeof(IProtoFactory)     , typeof(_IProtoFactoryImpl));
			
			Env.RegCrosser (typeof(IActionState)      , typeof(_IActionStateImpl));
			Env.RegCrosser(typeof(ILoadingFrame), typeof(_ILoadingFrameImpl));

            Env.RegCrosser(typeof(ITouchMessage), typeof(_ITouchMessageImpl));
            Env.RegCrosser(typeof(IListRectable), typeof(_IListRectableImpl));

		}

		//-------------------------------------------------
		// 类型转换
		//-------------------------------------------------

		class Convert {
			public Type type;
			public string method;
			public Func<object,object> conv;
		}

		/// <summary>
		/// Reg only appends and Conv searches in order, so when a type and method pair is
		/// registered twice, only the earliest conversion is used.
		/// </summary>
		static List<Convert> m_converts = new List<Convert>();

		static public void Reg(Type type, string method, Func<object, object> conv) {
			m_converts.Add (new Convert{ type=type, method=method, conv=conv });
		}

		static public object Conv(Type type, string method, object src) {
			// Types are compared by reference and method names by ordinal string equality, so a
			// name differing only in case does not match.
			Convert found = m_converts.Find (it => it.type == type && it.method == method);
			return found != null ? found.conv(src) : src;
		}
	}
}

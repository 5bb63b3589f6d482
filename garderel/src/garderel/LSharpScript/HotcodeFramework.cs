/*
 * Boots the hot-code side of the game. Start loads the CSV tables from a zipped binary blob, using
 * an adapter that routes binary data to DeBinary and JSON to DeJson. It then starts the state
 * manager with a factory for the Login and Main states, registers the player module, registers the
 * protocol types and their handlers, points the network codec at the proto manager, and hides a
 * debug window if one is present. Enter switches to the Login state and so relies on Start having
 * run.
 */
using System;
using garderel.pps;
using Net;
using UnityEngine;

namespace garderel.LSharpScript
{
    public class HotcodeFramework
    {
        tab.CSVTableManager m_csvManager = new tab.CSVTableManager();
        Util.CoroutineHelper m_coroutineHelper = new Util.CoroutineHelper();

        class CSer : Util.ICfgSerializer {
            public object Read(Type type, Util.IStream os) {
                return DeBinary.Serializer.Read(type, os);
            }
            public void Write(object value, Util.IStream os) {
                DeBinary.Serializer.Write(value, os);
            }
            public object JsonRead(Type type, string json) {
                return DeJson.Serializer.Read(type, json);
            }
            public string JsonWrite(object value) {
                return DeJson.Serializer.Write(value);
            }
        }

        public void Start(byte[] bytes)
		{
			// csv
			tab.CSVTableManager.Inst().LoadBinaryZipFile(bytes, new CSer(), false);
            
            // state manager
            StateManager.Inst().StartGame(new LoadingManager(), type =>
            {
                // Only Login and Main have states. The factory returns null for any other state
                // type.
                switch (type)
                {
                    case StateType.Login: return new LoginState();
                    case StateType.Main: return new MainState();
                }
                return null;
            });

            ModuleManager.Inst().Regist(new PlayerModule());

            Protos alloc = new Protos(null);
            ProtoReg.Register();
            _ProtoImpls.Register();
            // The codec's factory is assigned after ProtoReg and _ProtoImpls have registered the
            // types and handlers.
            NetHelper.factory = Protos.manager;

		    var panel = GameObject.FindObjectOfType<DebugWindow>();
		    if (panel)
		    {
		        Util.UnityHelper.Show(panel, false);
		    }

        }

		public void Stop()
		{
		}

        public void Enter() {
            StateManager.Instance.Change (StateType.Login);
        }
    }
}

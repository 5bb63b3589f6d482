// The game's start class: the MonoBehaviour the Unity player starts. It registers the VM bridges, makes the
// engine layer, starts the interpreter on the hot code's dll and pdb (assets under Resources), creates
// HotcodeFramework through the VM, hands it the table zip and enters the first state. Each frame it ticks the
// TimerManager, which fires onFrameUpdate and pumps the coroutine manager.
using System.Runtime.InteropServices;
using UnityEngine;
using VM;

namespace garderel
{
    public class GameMain : MonoBehaviour
    {
        void Awake()
        {
            CrossBridgeImpl.Reg();
            new Framework();
            var code = new RawCode
            {
                dll = Resources.Load<TextAsset>("Hotcode.dll").bytes,
                pdb = Resources.Load<TextAsset>("Hotcode.pdb").bytes,
            };
            CuaEntry.StartUp(CuaEntry.AssemblyType.CUA, new[] { code }, Util.Logger.Instance, RuntimeEnvironment.GetRuntimeDirectory());
            var type = CuaEntry.GetType("garderel.LSharpScript.HotcodeFramework");
            var framework = CuaEntry.CtorInvoke(type);
            CuaEntry.Invoke(CuaEntry.GetMethod(type, "Start", typeof(byte[])), framework, Resources.Load<TextAsset>("tables").bytes);
            CuaEntry.Invoke(CuaEntry.GetMethod(type, "Enter"), framework);
        }

        void Update()
        {
            Util.TimerManager.Inst().Update();
        }
    }
}

// The game's component base and the component that carries a hot script.
// A frame or list item is a prefab named like its script class in garderel.LSharpScript; its ILSharpWrapper makes
// the script object through the VM and forwards OnInitialize(this)/OnUnInitialize/OnShow/OnHide to it.
using System.Collections;
using UnityEngine;
using Util;
using VM;

namespace garderel
{
    public class BehaviorWrapper : MonoBehaviour
    {
        // Coroutines the script runs on this component; Util.Coroutine.manager runs them (TimerManager pumps it).
        public readonly CoroutineHelper coroutineHelper = new CoroutineHelper();

        public virtual void OnInitialize() { }
        public virtual void OnUnInitialize() { }
        public virtual void OnShow() { }
        public virtual void OnHide() { }

        // The script this component carries, as T; null if it carries none or one of another type.
        public T As<T>() where T : class
        {
            var wrapper = this as ILSharpWrapper;
            return wrapper == null ? null : wrapper.hotfixScript as T;
        }

        public Util.Coroutine StartCoroutine(IEnumerator routine)
        {
            return coroutineHelper.StartCoroutine(routine);
        }
    }

    public class ILSharpWrapper : BehaviorWrapper
    {
        const string ScriptNamespace = "garderel.LSharpScript.";

        // The name of the script class; a prefab is named like its script.
        public string script;

        // The script object: a VM.CuaInstance when the interpreter runs the hot code.
        public object hotfixScript { get; private set; }

        object m_type;

        public override void OnInitialize()
        {
            m_type = CuaEntry.GetType(ScriptNamespace + script);
            hotfixScript = CuaEntry.CtorInvoke(m_type);
            Call("OnInitialize", this);
        }

        public override void OnUnInitialize() { Call("OnUnInitialize"); }
        public override void OnShow() { Call("OnShow"); }
        public override void OnHide() { Call("OnHide"); }

        // Calls the script's method by name, non-public ones included; null when it has none.
        public object Call(string method, params object[] args)
        {
            return CuaEntry.CarefullyCall(m_type, method, hotfixScript, args);
        }

        // The list item template of a panel: its prefab, whose LSharpItemPanel carries the panel's script.
        public static LSharpItemPanel load(string panelName)
        {
            var item = Resources.Load<GameObject>(panelName).GetComponent<LSharpItemPanel>();
            item.script = panelName;
            return item;
        }
    }

    // One item of a list; index is its place in the list's values.
    public class LSharpItemPanel : ILSharpWrapper
    {
        public int index;
    }
}

/*
 * A base for response handlers that holds a typed message plus a long meta value and processes
 * them. A helper turns a server return code into an OK message box.
 */
using Net;
using Util;

namespace garderel.pps
{
    public abstract class IProtoTokenIdImpl<T> : IProto
    {
        private T m_proto;
        private long  m_value;

        public abstract void Process();

        public T proto { get { return m_proto; } }

        public long meta { get { return m_value; } }
        public IProtoTokenIdImpl(object proto, long meta)
		{
			// The cast throws InvalidCastException if proto is not a T. Any null check is left to
			// callers.
			m_proto = (T)proto;
			m_value = meta;
		}
    }

	public class ProtoUtil
	{
        public static void ErrRet(int ret)
        {
            var win = Singleton<GuiManager>.Instance.ShowFrame<garderel.LSharpScript.MessageBoxFrame>();
            // The code is looked up in the messageTip table. A code with no entry falls back to
            // the fixed text below.
            var msg = CSingleton<tab.messageTip>.Inst().Find(ret);
            if (msg != null) {
                win.SetDesc(msg.des, garderel.LSharpScript.MsgBoxType.Ok);
            } else {
                win.SetDesc("Unknown error!", garderel.LSharpScript.MsgBoxType.Ok);
            }
        }
	}
}

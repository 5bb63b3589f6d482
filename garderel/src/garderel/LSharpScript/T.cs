/*
 * Casts the hot-fix script held by a wrapper to the requested class, giving null when the type
 * does not match. AsUI first shows the frame named after that type.
 */
using UnityEngine;

namespace garderel.LSharpScript {
    public class T
	{
		static public Tt As<Tt>(BehaviorWrapper script) where Tt : class {
			return As<Tt>(script as ILSharpWrapper);
		}
		static public Tt As<Tt>(ILSharpWrapper script) where Tt : class {
			return script.hotfixScript as Tt;
		}
        static public Tt AsUI<Tt>() where Tt : class
        {
            return As<Tt>(GuiManager.Instance.ShowFrame(typeof(Tt).Name));
        }
	}
}

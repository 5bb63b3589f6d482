using Util;

namespace garderel
{
	/// <summary>
	/// The game's texts, kept in the messageTip table by id. With arguments the text is a
	/// string.Format pattern; without, it is returned as it stands. A missing id gives the id.
	/// </summary>
	public class CodeStr
	{
		public static string StrValue(int id, params object[] args)
		{
			var tip = CSingleton<tab.messageTip>.Inst().Find(id);
			if (tip == null)
				return id.ToString();
			return args.Length > 0 ? string.Format(tip.des, args) : tip.des;
		}
	}
}

using Util;

namespace garderel.cfg
{
	/// <summary>
	/// A text keyed by its code: error codes and the game's texts (see CodeStr).
	/// </summary>
	public class messageTip : Util.ISerializable
	{
		[PrimaryKey]
		public int id;
		public string des;

		public void Write(IStream os)
		{
			os.WriteInt32(id);
			os.WriteString(des);
		}

		public void Read(IStream os)
		{
			id = os.ReadInt32();
			des = os.ReadString();
		}
	}
}

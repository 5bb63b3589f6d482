using Util;

namespace garderel.cfg
{
	/// <summary>
	/// A player level; the last row is the top level.
	/// </summary>
	public class LevelConfig : Util.ISerializable
	{
		[PrimaryKey]
		public int id;

		public void Write(IStream os)
		{
			os.WriteInt32(id);
		}

		public void Read(IStream os)
		{
			id = os.ReadInt32();
		}
	}
}

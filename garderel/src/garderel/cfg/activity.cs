using Util;

namespace garderel.cfg
{
	/// <summary>
	/// A season on one map, shown by the frame named in uiFrame. ranks are in rising order: a
	/// player whose zero-based place is below rank gets itemId, and the last entry is the default.
	/// </summary>
	public class activity : Util.ISerializable
	{
		public class _rank
		{
			public int rank;
			public int itemId;
		}

		[PrimaryKey]
		public int id;
		public int mapId;
		public string uiFrame;
		public _rank[] ranks;

		public void Write(IStream os)
		{
			os.WriteInt32(id);
			os.WriteInt32(mapId);
			os.WriteString(uiFrame);
			os.WriteInt32(ranks.Length);
			for (int i = 0; i < ranks.Length; ++i)
			{
				os.WriteInt32(ranks[i].rank);
				os.WriteInt32(ranks[i].itemId);
			}
		}

		public void Read(IStream os)
		{
			id = os.ReadInt32();
			mapId = os.ReadInt32();
			uiFrame = os.ReadString();
			ranks = new _rank[os.ReadInt32()];
			for (int i = 0; i < ranks.Length; ++i)
			{
				ranks[i] = new _rank { rank = os.ReadInt32(), itemId = os.ReadInt32() };
			}
		}
	}
}

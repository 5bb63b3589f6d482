using Util;

namespace garderel.cfg
{
	/// <summary>
	/// One game screen. uiFrame is the frame's class name, mapRes its scene prefab, and drops the
	/// score tiers in rising order with the coins each tier gives.
	/// </summary>
	public class map : Util.ISerializable
	{
		public class _drop
		{
			public int score;
			public int coin;
		}

		[PrimaryKey]
		public int id;
		public string name;
		public string des;
		public string uiFrame;
		public string mapRes;
		public _drop[] drops;

		public void Write(IStream os)
		{
			os.WriteInt32(id);
			os.WriteString(name);
			os.WriteString(des);
			os.WriteString(uiFrame);
			os.WriteString(mapRes);
			os.WriteInt32(drops.Length);
			for (int i = 0; i < drops.Length; ++i)
			{
				os.WriteInt32(drops[i].score);
				os.WriteInt32(drops[i].coin);
			}
		}

		public void Read(IStream os)
		{
			id = os.ReadInt32();
			name = os.ReadString();
			des = os.ReadString();
			uiFrame = os.ReadString();
			mapRes = os.ReadString();
			drops = new _drop[os.ReadInt32()];
			for (int i = 0; i < drops.Length; ++i)
			{
				drops[i] = new _drop { score = os.ReadInt32(), coin = os.ReadInt32() };
			}
		}
	}
}

using Util;

namespace garderel.cfg
{
	/// <summary>
	/// A reward. res is the prefab shown for it; drops are what claiming it gives (id 2 is coins).
	/// </summary>
	public class item : Util.ISerializable
	{
		public class _drop
		{
			public int id;
			public int count;
		}

		[PrimaryKey]
		public int id;
		public string name;
		public string res;
		public _drop[] drops;

		public void Write(IStream os)
		{
			os.WriteInt32(id);
			os.WriteString(name);
			os.WriteString(res);
			os.WriteInt32(drops.Length);
			for (int i = 0; i < drops.Length; ++i)
			{
				os.WriteInt32(drops[i].id);
				os.WriteInt32(drops[i].count);
			}
		}

		public void Read(IStream os)
		{
			id = os.ReadInt32();
			name = os.ReadString();
			res = os.ReadString();
			drops = new _drop[os.ReadInt32()];
			for (int i = 0; i < drops.Length; ++i)
			{
				drops[i] = new _drop { id = os.ReadInt32(), count = os.ReadInt32() };
			}
		}
	}
}

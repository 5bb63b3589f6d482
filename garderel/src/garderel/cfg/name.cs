using Util;

namespace garderel.cfg
{
	/// <summary>
	/// Parts for player and monster names. Any cell may be blank; readers skip blank parts.
	/// </summary>
	public class name : Util.ISerializable
	{
		public string area;
		public string first;
		public string last;

		public void Write(IStream os)
		{
			os.WriteString(area);
			os.WriteString(first);
			os.WriteString(last);
		}

		public void Read(IStream os)
		{
			area = os.ReadString();
			first = os.ReadString();
			last = os.ReadString();
		}
	}
}

/// <summary>
/// A fixed-point number kept as its raw long; only the raw value in and out is in the build.
/// </summary>
public struct Fixed
{
    public static readonly Fixed Zero = new Fixed();

    long m_value;

    public long Inner()
    {
        return m_value;
    }

    public static Fixed InnerNew(long value)
    {
        return new Fixed { m_value = value };
    }

    public struct DIMI
    {
        public long v;
    }
}

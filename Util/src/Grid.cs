/*
 * An integer cell coordinate on the x-z plane, stored as two shorts. It offers arithmetic,
 * Manhattan length and a reversible packing into one int. Equals compares the packed codes, while
 * == compares the fields.
 */
using System;
using System.Text;

public struct Grid
{
    public static readonly Grid zero = new Grid(0, 0);

    public short x;
    public short z;

    /// <summary>
    /// Arguments are cast to short, so in an unchecked context values outside its range lose their
    /// upper bits.
    /// </summary>
    public Grid(int x, int z)
    {
        this.x = (short)x;
        this.z = (short)z;
    }

    public static Grid operator +(Grid a, Grid b)
    {
        return new Grid((short)(a.x + b.x), (short)(a.z + b.z));
    }

    public static Grid operator -(Grid a, Grid b)
    {
        return new Grid((short)(a.x - b.x), (short)(a.z - b.z));
    }

    public static Grid operator *(Grid a, int s)
    {
        return new Grid((short)(a.x * s), (short)(a.z * s));
    }

    public static int Dot(Grid a, Grid b)
    {
        return a.x * b.x + a.z * b.z;
    }

    public static int Det(Grid a, Grid b)
    {
        return a.x * b.z - a.z * b.x;
    }

    /// <summary>
    /// Manhattan distance from the origin: (3,-4) gives 7.
    /// </summary>
    public int length
    {
        get
        {
            return Math.Abs((int)x) + Math.Abs((int)z);
        }
    }

    public override bool Equals(object obj)
    {
        if (obj is Grid)
            return GetHashCode() == obj.GetHashCode();

        return false;
    }

    public override int GetHashCode() => HashCode(x, z);

    public override string ToString() => new StringBuilder().Append(x).Append(',').Append(z).ToString();

    /// <summary>
    /// Z is sign-extended before the addition, so (1,-1) packs to 65535, one below 1 &lt;&lt; 16.
    /// </summary>
    public static int HashCode(short x, short z) => (x << 16) + z;

    public static Grid FromHashCode(int code)
    {
        short z = (short)(code & 0xffff);
        // Subtracting the signed z first undoes its borrow: for 65535, z is -1 and (65535 + 1) >>
        // 16 gives x = 1.
        return new Grid { x = (short)((code - z) >> 16), z = z };
    }

    public static bool operator ==(Grid a, Grid b) => a.x == b.x && a.z == b.z;

    public static bool operator !=(Grid a, Grid b) => !(a == b);
}

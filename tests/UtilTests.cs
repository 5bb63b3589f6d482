using System.IO;
using Util;
using Xunit;

public class UtilTests
{
    [Fact]
    public void RawStreamRoundTrip()
    {
        var ms = new MemoryStream();
        var os = new RawStream(ms);
        os.WriteInt32(-5);
        os.WriteInt64(1L << 40);
        os.WriteString("héllo");
        os.WriteU32BigEdian(0x01020304);
        os.WriteDouble(2.5);
        ms.Position = 0;
        Assert.Equal(-5, os.ReadInt32());
        Assert.Equal(1L << 40, os.ReadInt64());
        Assert.Equal("héllo", os.ReadString());
        Assert.Equal(0x01020304u, os.ReadU32BigEdian());
        Assert.Equal(2.5, os.ReadDouble());
    }
}

using System;
using Xunit;
using ZenvoVo.Core;

namespace ZenvoVo.Tests.Core;

/// <summary>
/// The core's own reply models, read through the shared ParserFactory.
/// </summary>
public class ParsingTests
{
    [Fact]
    public void PacketedValues_ReadOneByteABigEndianNumberOrText_NullWhenTheLengthIsWrong()
    {
        var factory = ParserFactory.Instance;

        Assert.Equal((byte?)7, factory.Create<PacketedByte>().Parse(new byte[] { 7 }).Value);
        Assert.Null(factory.Create<PacketedByte>().Parse(new byte[] { 7, 8 }).Value);
        Assert.Equal(300u, factory.Create<PacketedInteger>().Parse(new byte[] { 0x01, 0x2C }).Value);
        Assert.Equal(0x01020304u, factory.Create<PacketedInteger>().Parse(new byte[] { 1, 2, 3, 4 }).Value);
        Assert.Null(factory.Create<PacketedInteger>().Parse(new byte[5]).Value);
        Assert.Equal("A1B2", factory.Create<PacketedString>().Parse(new byte[] { 0x41, 0x31, 0x42, 0x32, 0, 0 }).Value);
        Assert.Equal(string.Empty, factory.Create<PacketedString>().Parse((ZenvoVo.Core.Transport.IPacket)null).Value);
    }

    [Fact]
    public void ParserFactory_RefusesAModelWithoutParser()
    {
        Assert.Throws<InvalidOperationException>(() => ParserFactory.Instance.Create<Uri>());
    }
}

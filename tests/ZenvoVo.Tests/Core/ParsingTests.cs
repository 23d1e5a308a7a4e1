/*
 * Reads replies through ParserFactory.Instance and checks that packeted values are null when the
 * length is wrong and that a type with no parser is refused.
 */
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
    public void PacketedValues_AreNullWhenTheLengthIsWrong()
    {
        var factory = ParserFactory.Instance;

        Assert.Null(factory.Create<PacketedByte>().Parse(new byte[] { 7, 8 }).Value);
        Assert.Null(factory.Create<PacketedInteger>().Parse(new byte[5]).Value);
        // The cast selects the IPacket overload, and a null packet gives an empty string rather
        // than null.
        Assert.Equal(string.Empty, factory.Create<PacketedString>().Parse((ZenvoVo.Core.Transport.IPacket)null).Value);
    }

    [Fact]
    public void ParserFactory_RefusesAModelWithoutParser()
    {
        Assert.Throws<InvalidOperationException>(() => ParserFactory.Instance.Create<Uri>());
    }
}

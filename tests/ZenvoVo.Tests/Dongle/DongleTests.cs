/*
 * Checks the access-level lookup with no dongle attached, mode parsing from strings, and firmware
 * download against a local HttpListener. The download test picks a free port and serves a single
 * request. The client must return the file only when it sent the expected key and the CRC32
 * matches, and an empty array otherwise.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using ZenvoVo.Core.Utilities;
using ZenvoVo.Dongle;

namespace ZenvoVo.Tests.Dongle;

public class DongleTests
{
    [Fact]
    public async Task AccessLevel_WithoutDongle_IsCustomerMode()
    {
        // With no dongle, every lookup falls back to customer mode and gives no dongle id, whether
        // it passes true or reads the cached value.
        Assert.Equal(ToolsModes.CustomerMode, await Authorizer.GetAccessLevel());
        Assert.Equal(ToolsModes.CustomerMode, await Authorizer.GetAccessLevel(true));
        Assert.Equal(ToolsModes.CustomerMode, Authorizer.GetCachedOrDefault());
        Assert.False(await Authorizer.ActiveServiceCenter());
        Assert.False(Authorizer.AnyDonglesAttached());
        Assert.Null(Authorizer.DongleId());
    }

    [Theory]
    [InlineData("service", ToolsModes.ServiceCenterMode)]
    [InlineData("FACTORY", ToolsModes.ServiceCenterMode | ToolsModes.FactoryMode)]
    [InlineData("Developer", ToolsModes.ServiceCenterMode | ToolsModes.FactoryMode | ToolsModes.DeveloperMode)]
    [InlineData("customer", ToolsModes.CustomerMode)]
    [InlineData(null, ToolsModes.CustomerMode)]
    public void ToolsMode_FromString(string access, ToolsModes expected)
    {
        // Per the data, names match regardless of case, each higher mode carries the flags of the
        // lower ones, and null gives customer mode.
        Assert.Equal(expected, ToolsMode.FromString(access));
    }

    /// <summary>
    /// Serves <c>/fw.bin</c> on 127.0.0.1 (any other path is 404) and downloads it with the CRC32 and
    /// link given; null link or CRC32 give the info no such field, "-" gives no info at all.
    /// A chunked answer carries no content length.
    /// </summary>
    [Theory]
    [InlineData("/fw.bin", null, true)]
    [InlineData("/fw.bin", "DEADBEEF", false)]
    [InlineData("/missing.bin", null, false)]
    [InlineData("not a link", null, false)]
    [InlineData("-", null, false)]
    [InlineData("/fw.bin", null, true, true)]
    public async Task DownloadFirmware_ReturnsTheFileOnlyWhenItsCrc32Matches(string link, string crc, bool accepted, bool chunked = false)
    {
        var firmware = new byte[3000];
        new Random(7).NextBytes(firmware);
        // A null CRC becomes the file's own checksum as eight lowercase hex digits, and the seeded
        // Random gives the same file on every run.
        crc ??= Crc32.ComputeChecksum(firmware).ToString("x8");

        // Port 0 lets the OS choose a free port, which is read back and released so HttpListener
        // can take it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var prefix = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        var server = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            // Only /fw.bin requested with x-api-key equal to the key given to the client is
            // served. Anything else gets a 404.
            if (context.Request.Url.AbsolutePath == "/fw.bin" && context.Request.Headers["x-api-key"] == "key")
            {
                if (chunked)
                {
                    context.Response.SendChunked = true;
                }
                else
                {
                    context.Response.ContentLength64 = firmware.Length;
                }
                await context.Response.OutputStream.WriteAsync(firmware, 0, firmware.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        });

        // A link starting with / is joined to the local prefix without doubling the slash, while
        // other links are used as given.
        var info = link == "-" ? null : new CloudFirmwareInfo { Link = link.StartsWith("/") ? prefix + link.Substring(1) : link, CRC32 = crc };
        var data = await new PTIFirmwareSdkClient("key").DownloadFirmware(info);

        Assert.Equal(accepted ? firmware : new byte[0], data);
        listener.Stop();
    }
}

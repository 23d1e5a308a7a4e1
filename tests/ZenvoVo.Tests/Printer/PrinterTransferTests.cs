/*
 * Checks discovery and the bulk transfer paths of PhoenixPrinter and PhoenixBootloader against the
 * fixture's device. Logos, PIN files and firmware images are written to temporary files and sent
 * through the printer classes. The results are then compared with what the device recorded in
 * Logos, Pins, Firmware and Commands. Failure paths are covered too: a wrong bitmap width,
 * firmware for another model, a dropped PIN packet and a printer that stops answering. The legacy
 * flash test also polls the program's internal SQLite database for the update's history row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using Xunit;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Phoenix;

namespace ZenvoVo.Tests.Printer;

/// <summary>
/// Discovery and the jobs that move files to the printer (logos, PIN files, firmware), run through
/// the program's own classes against the stand-in printer.
/// </summary>
[Collection("Printer")]
public class PrinterTransferTests
{
    private readonly PrinterFixture _fx;

    public PrinterTransferTests(PrinterFixture fx) => _fx = fx;

    /// <summary>
    /// A GUID prefix keeps file names from colliding between tests and runs in the shared temp
    /// folder.
    /// </summary>
    private static string TempFile(string name, byte[] data)
    {
        string path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}_{name}");
        File.WriteAllBytes(path, data);
        return path;
    }

    [Theory]
    [InlineData(false, DeviceTypes.Phoenix, true)]
    [InlineData(false, DeviceTypes.PhoenixBootloader, false)]
    [InlineData(true, DeviceTypes.PhoenixBootloader, true)]
    public async Task Discovery_FindsThePrinter_OrItsBootloaderOnlyInBootloaderMode(bool bootloader, DeviceTypes type, bool found)
    {
        // Cases traced: normal mode finds Phoenix, normal mode does not find PhoenixBootloader,
        // and bootloader mode does find PhoenixBootloader.
        _fx.Device(bootloader: bootloader);

        string port = await Discovery.FindDeviceAsync(type, null, _fx.Port);

        Assert.Equal(found, port == _fx.Port);
    }

    [Fact]
    public async Task WriteBitmap_StandInHoldsTheSameImageBits()
    {
        var device = _fx.Device();
        // Creates an empty file only to get a unique path, which bitmap.Save then overwrites.
        string path = TempFile("logo.png", new byte[0]);
        using (var bitmap = new Bitmap(384, 10))
        {
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // A solid black strip 8 pixels wide down the left edge, with the rest white.
                g.FillRectangle(Brushes.Black, 0, 0, 8, 10);
            }

            bitmap.Save(path, ImageFormat.Png);
        }

        using var printer = new PhoenixPrinter(_fx.Port, 19200);
        Assert.Equal(ReturnCode.OK, await printer.WriteBitmapAsync(null, path));

        // 384 pixels / 8 = 48 bytes per row. The 8 black pixels set every bit of byte 0 (0xFF) and
        // white leaves bits clear. The expectation is 10 such rows, 480 bytes, arriving as 10
        // packets.
        var row = new byte[48];
        row[0] = 0xFF;
        Assert.Equal(10, device.Logos[1].Packets);
        Assert.Equal(Enumerable.Repeat(row, 10).SelectMany(r => r), device.Logos[1].Data);
        Assert.Equal('Y', device.Commands.Last());
    }

    [Fact]
    public void WriteBitmap_OfAWrongWidth_IsRefusedBeforeAnyLogoIsSent()
    {
        var device = _fx.Device();
        string path = TempFile("narrow.png", new byte[0]);
        // One pixel narrower than the 384 accepted above.
        using (var bitmap = new Bitmap(383, 10))
        {
            bitmap.Save(path, ImageFormat.Png);
        }

        using var printer = new PhoenixPrinter(_fx.Port, 19200);
        Assert.Equal(ReturnCode.InvalidBitmapDimensions, printer.WriteBitmap(null, path));

        // The width check must reject the file before the logo command 0x5D is ever sent.
        Assert.DoesNotContain(0x5D, device.Commands);
    }

    [Fact]
    public async Task WritePinFile_StandInVerifiesTheThousandPacketsAndCountsThePins()
    {
        var device = _fx.Device(model: (byte)PhoenixModels.Pin);
        string path = PinFile();
        using var printer = new PhoenixPrinter(_fx.Port, 19200);

        Assert.Equal(ReturnCode.OK, await printer.WritePINFileAsync(path, null));

        // The device counts 1000 packets holding 50000 bytes in total, 50 per packet.
        Assert.Equal((1000, 50000), (device.Pins.Packets, device.Pins.Data.Count));
        var pins = printer.GetPinCounts();
        // The printer then reports 10000 available PINs and a checksum matching the device's,
        // compared as an unsigned 16-bit value.
        Assert.Equal((10000, (int)(ushort)device.Pins.Checksum), (pins.Available, pins.Checksum));
    }

    [Fact]
    public async Task FlashUpdate_LegacyFirmware_StandInHoldsTheImage_WithProgressAndAHistoryRow()
    {
        const byte model = (byte)PhoenixModels.TI_1246_OEM;
        var device = _fx.Device(model: model);
        // 1000 pattern bytes (i * 31 truncated to a byte) followed by two trailer bytes built from
        // the model. 1002 bytes are expected to arrive unchanged.
        byte[] image = Enumerable.Range(0, 1000).Select(i => (byte)(i * 31)).Concat(new byte[] { 0x20 | model, 0x20 | model }).ToArray();
        string path = TempFile("legacy.firmware", image);
        var monitor = new ProgressMonitor();
        double progress = 0;
        monitor.OnFlashProgressUpdated += (s, e) => progress = e.Progress;
        using var printer = new PhoenixPrinter(_fx.Port, 19200);

        Assert.Equal(ReturnCode.Good, await printer.FlashUpdateAsync(path, monitor));

        Assert.Equal(image, device.Firmware.Data);
        Assert.True(progress > 0.99);
        using var db = new SQLiteConnection(Library.InternalDatabaseLocation);
        int rows = 0;
        // The history row is saved in the background, so this polls up to 50 times, 100 ms apart
        // (about 5 seconds), stopping at the first count above zero.
        for (int i = 0; i < 50 && rows == 0; i++, Thread.Sleep(100))
        {
            try
            {
                rows = db.ExecuteScalar<int>("SELECT COUNT(*) FROM FlashUpdateRecord WHERE RequestFirmwareName = ?", Path.GetFileName(path));
            }
            catch (SQLiteException)
            {
                // the background save has not created the table yet (a first run)
            }
        }

        Assert.Equal(1, rows);
    }

    [Fact]
    public async Task FlashUpdate_FirmwareForAnotherModel_IsRefusedByThePrinter()
    {
        var device = _fx.Device(model: (byte)PhoenixModels.TI_1246_OEM);
        // The trailer bytes do not match the 0x20 | model pattern of the device's model, so the
        // printer returns Incompatible and Firmware stays null.
        string path = TempFile("other.firmware", new byte[] { 1, 2, 3, 4, 0x24, 0x24 }); // Sentry
        using var printer = new PhoenixPrinter(_fx.Port, 19200);

        Assert.Equal(ReturnCode.Incompatible, await printer.FlashUpdateAsync(path, new ProgressMonitor()));

        Assert.Null(device.Firmware);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task FlashUpdate_Ptix_BootloaderGetsTheImageAndStartsTheApplication(bool fromBootloader)
    {
        // a PhoenixBootloader flashes a printer waiting in its bootloader; a PhoenixPrinter first
        // moves a Universal printer into its bootloader
        var device = _fx.Device(model: (byte)PhoenixModels.Universal, bootloader: fromBootloader);
        byte[] image = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
        // The file is "PTIX" followed by the image. Only the image itself, without the 4-byte
        // prefix, must reach the device.
        string path = TempFile("app.ptix", Encoding.ASCII.GetBytes("PTIX").Concat(image).ToArray());
        using PhoenixPrinter printer = fromBootloader ? new PhoenixBootloader(_fx.Port) : new PhoenixPrinter(_fx.Port, 19200);

        Assert.Equal(ReturnCode.Good, await printer.FlashUpdateAsync(path, new ProgressMonitor()));

        Assert.Equal(image, device.Firmware.Data);
        // After flashing, the device must have left its bootloader and started the application.
        Assert.False(device.InBootloader);
        if (!fromBootloader)
        {
            // the Firmware tab reconnects after the update: the bootloader must not hold the port
            Assert.Equal(ReturnCode.OK, await printer.RecoverConnectionAsync());
            // After reconnecting, no port handles may remain open.
            Assert.Equal(0, _fx.OpenHandles());
        }
    }

    /// <summary>A valid PIN file: 10000 records of 12 decimal digits, six zero verify bytes, obfuscated.</summary>
    private static string PinFile()
    {
        // Builds the records in memory before the per-byte transform is applied to them.
        var plain = new List<byte>();
        for (int r = 0; r < 10000; r++)
        {
            // Each record is 12 digits in 0..9, shifted by r * 7 so records differ. Record 0 is
            // 0..9,0,1, for example.
            plain.AddRange(Enumerable.Range(0, 12).Select(j => (byte)((r * 7 + j) % 10)));
            // Only the first six records get a trailing zero byte, giving 120000 + 6 = 120006
            // bytes in total.
            if (r < 6)
            {
                plain.Add(0);
            }
        }

        // Every byte goes through the same byte-wrapping arithmetic before being written.
        return TempFile("pins.bin", plain.Select(p => (byte)((byte)~(byte)(p + 210) - 23)).ToArray());
    }

    [Fact]
    public async Task WritePinFile_APacketLostOnTheLine_IsSentAgain()
    {
        var device = _fx.Device(model: (byte)PhoenixModels.Pin);
        // The device drops packet 5 once. The counts below still reaching 1000 packets and 50000
        // bytes show it was sent again.
        device.LosePinPacket = 5;
        using var printer = new PhoenixPrinter(_fx.Port, 19200);

        Assert.Equal(ReturnCode.OK, await printer.WritePINFileAsync(PinFile(), null));

        Assert.Equal((1000, 50000), (device.Pins.Packets, device.Pins.Data.Count));
    }

    [Fact]
    public async Task WritePinFile_PrinterNotAnswering_IsNotReportedAsLoaded()
    {
        var device = _fx.Device(model: (byte)PhoenixModels.Pin);
        using var printer = new PhoenixPrinter(_fx.Port, 19200);
        // The model is read while the device still answers, so only the PIN transfer itself meets
        // silence.
        Assert.Equal(PhoenixModels.Pin, printer.GetModel());
        device.Silent = true;
        var monitor = new ProgressMonitor();
        var messages = new List<string>();
        monitor.OnFlashMessage += (s, e) => messages.Add(e.Message);

        Assert.NotEqual(ReturnCode.OK, await printer.WritePINFileAsync(PinFile(), monitor));

        // A failed transfer must not emit any progress message containing "Okay".
        Assert.DoesNotContain(messages, m => m.Contains("Okay"));
    }
}

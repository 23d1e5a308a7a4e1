// Stand-in (not part of the product): a Phoenix ticket printer simulated in software, for tests and
// manual runs on Linux where no printer is attached. It serves the far end of a socat pty pair whose
// near end (e.g. /dev/ttyUSB_PHX0) the program opens as a serial port, and answers the printer's
// wire protocol from its own state:
// - application packets [size][~size][payload][sum] get ACK AA, NAK AC or a data packet;
// - bootloader packets [len][payload][sum] get AA / AC or [len][cmd][data][sum]; while it runs the
//   application it answers them with NAK, as a printer without a running bootloader does;
// - unknown commands get NAK.
// It prints nothing: print jobs are listed in Jobs. What a set command stores the matching get
// returns; ticket layouts, logos, PIN files and firmware it receives are kept with packet counts
// and checksums, so a test can compare them with what was sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PhoenixStandIn;

/// <summary>
/// Data the stand-in received and kept: the bytes, the number of packets they came in and a
/// 32-bit byte sum.
/// </summary>
public sealed class Received
{
    /// <summary>Header bytes of the transfer (e.g. a logo's width and height).</summary>
    public byte[] Header { get; internal set; } = new byte[0];

    /// <summary>Received bytes in order.</summary>
    public List<byte> Data { get; } = new List<byte>();

    /// <summary>Number of data packets accepted.</summary>
    public int Packets { get; internal set; }

    /// <summary>Sum of all received bytes.</summary>
    public uint Checksum => Data.Aggregate(0u, (s, b) => s + b);
}

/// <summary>
/// The stand-in printer. Start opens the far pty end and answers on a background thread; Stop ends
/// it. State is public so tests can set up a condition and compare results.
/// </summary>
public sealed class StandInPrinter : IDisposable
{
    /// <summary>Single-byte acknowledge.</summary>
    public const byte Ack = 0xAA;

    /// <summary>Single-byte negative acknowledge.</summary>
    public const byte Nak = 0xAC;

    private const int Ext = 0x7F00, Boot = 0x10000;
    private static readonly byte[] A = { Ack }, N = { Nak };

    private readonly string _path;
    private readonly Dictionary<int, Func<byte[], byte[]>> _handlers = new Dictionary<int, Func<byte[], byte[]>>();
    private readonly object _sync = new object();
    private readonly DateTime _started = DateTime.Now;
    private int _fd = -1;
    private volatile bool _run;
    private Thread _thread;
    private Received _logo, _pin, _flash;
    private int _ticket, _logoBytes, _pinNext, _flashBase;

    /// <summary>Creates a printer serving <paramref name="path"/> (the far end of the pty pair).</summary>
    public StandInPrinter(string path, string revision, byte model)
    {
        _path = path;
        Revision = revision;
        Model = model;
        Register();
    }

    /// <summary>Revision text answered to 'y' (32 ASCII bytes: major, '.', minor, model, firmware).</summary>
    public string Revision { get; set; }

    /// <summary>Model byte answered to 'x' and required by a legacy flash request.</summary>
    public byte Model { get; set; }

    /// <summary>Bootloader version, e.g. 105 for 1.05.</summary>
    public int BootloaderVersion { get; set; } = 105;

    /// <summary>True while the bootloader runs instead of the application.</summary>
    public bool InBootloader { get; set; }

    /// <summary>True to read and answer nothing, like a hung or unpowered printer.</summary>
    public bool Silent { get; set; }

    /// <summary>Status register bytes; a fatal error makes print jobs fail with NAK.</summary>
    public byte DipSwitches { get; set; }
    public byte NonFatalErrors { get; set; }
    public byte FatalErrors { get; set; }
    public byte EscPosRegister { get; set; }

    /// <summary>Paper sensor readings (no paper, low paper).</summary>
    public byte[] PaperLevels { get; set; } = { 0x10, 0x40 };

    /// <summary>True while paired to a Sentry unit.</summary>
    public bool Paired { get; set; } = true;

    /// <summary>Burn-in hours counted before this run.</summary>
    public int BurnInHours { get; set; }

    /// <summary>Value last stored under each getter's command key (cmd, or 0x7F00 | sub-command).</summary>
    public Dictionary<int, byte[]> Settings { get; } = new Dictionary<int, byte[]>();

    /// <summary>
    /// Commands received, in order: the command byte, 0x7F00 | sub-command for 0x7F commands, or
    /// 0x10000 | command for bootloader packets (flash data packets are not listed).
    /// </summary>
    public List<int> Commands { get; } = new List<int>();

    /// <summary>Print jobs done, in order (e.g. "test ticket 1", "report 01 02 34 31 12 34").</summary>
    public List<string> Jobs { get; } = new List<string>();

    /// <summary>Ticket layout headers by ticket type.</summary>
    public Dictionary<int, byte[]> TicketHeaders { get; } = new Dictionary<int, byte[]>();

    /// <summary>Ticket layout lines by (ticket type, line number), as sent (padded to the field width).</summary>
    public Dictionary<(int Ticket, int Line), string> TicketLines { get; } = new Dictionary<(int, int), string>();

    /// <summary>Logos by slot; Header holds width and height.</summary>
    public Dictionary<int, Received> Logos { get; } = new Dictionary<int, Received>();

    /// <summary>Number of a PIN packet lost once on the line: it is not kept and gets no reply; 0 for none.</summary>
    public int LosePinPacket { get; set; }

    /// <summary>The last PIN file whose checksum verified.</summary>
    public Received Pins { get; private set; }

    /// <summary>The last firmware image whose flash ended with a good checksum.</summary>
    public Received Firmware { get; private set; }

    /// <summary>Number of reboot commands.</summary>
    public int Reboots { get; private set; }

    /// <summary>Opens the far end and starts answering.</summary>
    public void Start()
    {
        _fd = open(_path, 2 | 0x100); // O_RDWR | O_NOCTTY
        if (_fd < 0)
        {
            throw new IOException($"Cannot open {_path} (errno {Marshal.GetLastWin32Error()})");
        }

        _run = true;
        _thread = new Thread(Loop) { IsBackground = true, Name = "stand-in printer" };
        _thread.Start();
    }

    /// <summary>Stops answering and closes the far end.</summary>
    public void Stop()
    {
        _run = false;
        _thread?.Join();
        _thread = null;
        if (_fd >= 0)
        {
            close(_fd);
            _fd = -1;
        }
    }

    /// <inheritdoc />
    public void Dispose() => Stop();

    /// <summary>Answers one complete frame; null means no reply.</summary>
    private byte[] Handle(byte[] frame)
    {
        lock (_sync)
        {
            if (Silent)
            {
                return null;
            }

            if (frame.Length < 2 || frame.Take(frame.Length - 1).Aggregate((byte)0, (s, b) => (byte)(s + b)) != frame[frame.Length - 1])
            {
                return N;
            }

            bool app = frame.Length >= 4 && (byte)(frame[0] + frame[1]) == 0xFF;
            if (InBootloader || !app)
            {
                Commands.Add(Boot | frame[1]);
                // A bootloader frame; the application does not run a bootloader and refuses it.
                return InBootloader && frame.Length > 2 && _handlers.TryGetValue(Boot | frame[1], out var boot)
                    ? boot(Slice(frame, 2, frame.Length - 3)) : N;
            }

            byte[] payload = Slice(frame, 2, frame.Length - 3);
            if (_flash != null && payload[0] != 0xF3)
            {
                return FlashData(Slice(payload, 1, payload.Length - 1));
            }

            int key = payload[0];
            byte[] args = Slice(payload, 1, payload.Length - 1);
            if (key == 0x7F && args.Length > 0)
            {
                key = Ext | args[0];
                args = Slice(args, 1, args.Length - 1);
            }

            Commands.Add(key);
            return _handlers.TryGetValue(key, out var handler) ? handler(args) : N;
        }
    }

    private void Register()
    {
        // identity and status
        On('y', a => Data(Encoding.ASCII.GetBytes(Revision.PadRight(32).Substring(0, 32))));
        On('x', a => Data(Model));
        On('|', a => Data((byte)~DipSwitches, NonFatalErrors, FatalErrors, EscPosRegister));
        On('I', a => Data(PaperLevels));
        On(0xF4, a => A);
        On(Ext | 0x0E, a => { Reboots++; return A; });
        On(0x32, a => { InBootloader = true; return null; }); // jumps to the bootloader, no reply

        // settings: the set command stores, the get command returns
        Pair('h', '}', 2, a => a[0] <= 5 && a[1] <= 2, 4, 0);
        Pair('_', '{', 8, null, new byte[8]);
        Pair('F', 'z', 6, null, Encoding.ASCII.GetBytes("012345"));
        Pair(Ext | 0x10, Ext | 0x0F, 0, a => a.Length > 0 && a.Length <= 16, Encoding.ASCII.GetBytes("A1B2C3"));
        Pair(Ext | 0x11, Ext | 0x12, 1, null, 0);
        Pair(Ext | 0x15, Ext | 0x13, 1, null, 0);
        Pair(Ext | 0x17, Ext | 0x16, 1, null, 0);
        Pair(Ext | 0x18, Ext | 0x19, 4, null, 0, 0, 0, 0);
        Pair(Ext | 0x1B, Ext | 0x1A, 1, null, 0);
        Pair(Ext | 0x1D, Ext | 0x1C, 1, null, 6);
        Pair(Ext | 0x23, Ext | 0x22, 19, null, new byte[19]);
        Pair(Ext | 0x25, Ext | 0x24, 1, null, 0);
        Pair(Ext | 0x27, Ext | 0x26, 33, null, new byte[33]);
        Pair(Ext | 0x29, Ext | 0x28, 1, null, 0);
        Pair(Ext | 0x2C, Ext | 0x2C, 48, null, new byte[48]);
        Pair(Ext | 0x2B, Ext | 0x2A, 1, null, 0);
        Pair(Ext | 0x32, Ext | 0x31, 1, null, 0);
        Pair(Ext | 0x63, Ext | 0x63, 1, null, 0);
        // 0x28 reads the duplicate keys on SEN2 firmware and the pre-keyword flag on others.
        On(Ext | 0x28, a => Data(Settings[Revision.Contains("SEN2") ? Ext | 0x2C : Ext | 0x28]));
        On(Ext | 0x14, a => Data(Be(BurnInHours + (Settings[Ext | 0x13][0] != 0 ? (int)(DateTime.Now - _started).TotalHours : 0), 4)));
        // ESC/POS options arrive as "autocut off, ignore LF, ignore CR" and read back as enabled flags
        foreach (int sub in new[] { 0x2D, 0x2E, 0x2F })
        {
            Settings[Ext | sub] = new byte[] { 1 };
            On(Ext | sub, a => Data(Settings[Ext | sub]));
        }
        On(Ext | 0x03, a => a.Length != 3 ? N : Store(
            (Ext | 0x2D, new[] { (byte)(a[0] == 0 ? 1 : 0) }),
            (Ext | 0x2E, new[] { (byte)(a[1] == 0 ? 1 : 0) }),
            (Ext | 0x2F, new[] { (byte)(a[2] == 0 ? 1 : 0) })));
        Settings[Ext | 0x30] = new byte[] { 0 };
        On(Ext | 0x30, a => Data(Settings[Ext | 0x30]));
        On('E', a => Store((Ext | 0x30, new byte[] { 1 })));
        On(Ext | 0x0C, a => Data((byte)(Paired ? 1 : 0)));
        On(Ext | 0x0D, a => { Paired = false; return A; });

        // print jobs
        Print(0x60, a => a.Length == 0, a => "test ticket 1");
        Print(0x61, a => a.Length == 0, a => "test ticket 2");
        Print(0x62, a => a.Length == 0, a => "test ticket 3");
        Print('G', a => a.Length == 0, a => "test pattern");
        Print('e', a => a.Length == 0, a => "partial cut");
        Print('f', a => a.Length == 0, a => "full cut");
        Print('c', a => a.Length == 0, a => "daily report");
        Print('d', a => a.Length == 6, a => "report " + Hex(a));
        Print('g', a => a.Length == 0, a => "clear books");
        Print(Ext | 0x08, a => Pins != null, a => "all pins");

        // ticket layouts: header, lines, end of operation
        On(0x5B, a =>
        {
            if (a.Length < 5 || (a.Length - 5) % 3 != 0)
            {
                return N;
            }

            _ticket = a[0] & 0x0F;
            TicketHeaders[_ticket] = a;
            return A;
        });
        On(0x5C, a =>
        {
            if (_ticket == 0 || a.Length < 3 || a.Length != 3 + a[2] || a[0] + 1 != _ticket)
            {
                return N;
            }

            TicketLines[(a[0] + 1, a[1] + 1)] = Encoding.ASCII.GetString(a, 3, a[2]);
            return A;
        });
        On('Y', a =>
        {
            _ticket = 0;
            _logo = null;
            return A;
        });

        // logos: header (slot, width, height), then rows of 48 bytes
        On(0x5D, a =>
        {
            int width = a.Length == 5 ? a[1] << 8 | a[2] : 0, height = a.Length == 5 ? a[3] << 8 | a[4] : 0;
            if (a.Length != 5 || a[0] > 3 || width != 384 || height < 1 || height > 341)
            {
                return N;
            }

            _logo = Logos[a[0]] = new Received { Header = Slice(a, 1, 4) };
            _logoBytes = width / 8 * height;
            return A;
        });
        On(0x5E, a => _logo == null || a.Length != 48 || _logo.Data.Count >= _logoBytes ? N : Append(_logo, a));

        // PIN files: permission (approval byte + 6-character serial), numbered packets, checksum
        On(Ext | 0x04, a =>
        {
            _pin = new Received();
            _pinNext = 1;
            string sn = Encoding.ASCII.GetString(Settings[Ext | 0x0F]).PadRight(6, '0').Substring(0, 6);
            return Data(new byte[] { Ack }.Concat(Encoding.ASCII.GetBytes(sn)).ToArray());
        });
        On(Ext | 0x05, a =>
        {
            if (a.Length == 52 && (a[0] << 8 | a[1]) == LosePinPacket)
            {
                LosePinPacket = 0;
                return null;
            }

            if (_pin == null || a.Length != 52 || (a[0] << 8 | a[1]) != _pinNext)
            {
                return N;
            }

            _pinNext++;
            return Append(_pin, Slice(a, 2, 50));
        });
        On(Ext | 0x06, a =>
        {
            bool good = _pin != null && a.Length == 2 && (ushort)_pin.Checksum == (a[0] << 8 | a[1]);
            Pins = good ? _pin : Pins;
            _pin = null;
            return good ? A : N;
        });
        On(Ext | 0x07, a => Data(Be(0, 2).Concat(Be((Pins?.Packets ?? 0) * 10, 2)).Concat(Be((int)(Pins?.Checksum ?? 0), 2)).ToArray()));

        // legacy flashing: request (firmware model must match), addressed data, exit with checksum
        On(0xF0, a =>
        {
            if (a.Length != 1 || a[0] != Model)
            {
                return N;
            }

            _flash = new Received();
            _flashBase = -1;
            return A;
        });
        On(0xF3, a =>
        {
            bool good = _flash != null && _flash.Data.Count > 0 && ImageChecksOut(_flash.Data);
            Firmware = good ? _flash : Firmware;
            _flash = null;
            return good ? A : N;
        });

        // bootloader: revision, image blocks (offset 0 starts a new image), EEPROM values to keep,
        // checksum of the image, start of the application (which takes over the received image)
        On(Boot | 0x15, a => BootData(0x15, Be(BootloaderVersion, 2)));
        On(Boot | 0xF1, a =>
        {
            if (a.Length > 3 && (a[0] | a[1] | a[2]) == 0)
            {
                _flash = new Received();
                _flashBase = -1;
            }

            return _flash == null ? N : FlashData(a);
        });
        On(Boot | 0xF2, a => a.Length < 6 ? N : Store(('z', Slice(a, 0, 6)), (Ext | 0x0F, Slice(a, 6, a.Length - 6))));
        On(Boot | 0x85, a => BootData(0x85, Be((int)((_flash ?? Firmware)?.Checksum ?? 0), 2)));
        On(Boot | 0x65, a =>
        {
            Firmware = _flash ?? Firmware;
            _flash = null;
            InBootloader = false;
            return A;
        });
    }

    /// <summary>
    /// A legacy image checks out when it ends in its model trailer: two equal bytes whose low
    /// nibble is this printer's model.
    /// </summary>
    private bool ImageChecksOut(List<byte> image) =>
        image.Count >= 2 && image[image.Count - 1] == image[image.Count - 2] && (image[image.Count - 1] & 0x0F) == (Model & 0x0F);

    /// <summary>One flash block: [24-bit address][data]; addresses must follow on without gaps.</summary>
    private byte[] FlashData(byte[] a)
    {
        if (a.Length < 4)
        {
            return N;
        }

        int address = a[0] << 16 | a[1] << 8 | a[2];
        if (_flashBase < 0)
        {
            _flashBase = address;
        }

        return address != _flashBase + _flash.Data.Count ? N : Append(_flash, Slice(a, 3, a.Length - 3));
    }

    private void On(int key, Func<byte[], byte[]> handler) => _handlers[key] = handler;

    /// <summary>
    /// A stored value: <paramref name="set"/> stores its arguments (of <paramref name="length"/>
    /// bytes, 0 for any, passing <paramref name="valid"/>) and <paramref name="get"/> returns them;
    /// with get == set the value can only be set.
    /// </summary>
    private void Pair(int set, int get, int length, Func<byte[], bool> valid, params byte[] initial)
    {
        Settings[get] = initial;
        if (get != set)
        {
            On(get, a => Data(Settings[get]));
        }

        On(set, a => (length > 0 && a.Length != length) || (valid != null && !valid(a)) ? N : Store((get, a)));
    }

    private void Print(int key, Func<byte[], bool> valid, Func<byte[], string> job) =>
        On(key, a =>
        {
            if (FatalErrors != 0 || !valid(a))
            {
                return N;
            }

            Jobs.Add(job(a));
            return A;
        });

    private byte[] Store(params (int Key, byte[] Value)[] values)
    {
        foreach (var v in values)
        {
            Settings[v.Key] = v.Value;
        }

        return A;
    }

    private static byte[] Append(Received r, byte[] data)
    {
        r.Data.AddRange(data);
        r.Packets++;
        return A;
    }

    /// <summary>Frames an application data packet.</summary>
    public static byte[] Data(params byte[] payload)
    {
        var size = (byte)(payload.Length + 2);
        var frame = new[] { size, (byte)~size }.Concat(payload).ToList();
        frame.Add(frame.Aggregate((byte)0, (s, b) => (byte)(s + b)));
        return frame.ToArray();
    }

    /// <summary>Frames a bootloader data packet: [len][cmd][data][sum], len excluding the sum.</summary>
    public static byte[] BootData(byte cmd, byte[] data)
    {
        var frame = new List<byte> { (byte)(data.Length + 2), cmd };
        frame.AddRange(data);
        frame.Add(frame.Aggregate((byte)0, (s, b) => (byte)(s + b)));
        return frame.ToArray();
    }

    private static byte[] Be(int value, int bytes) =>
        Enumerable.Range(0, bytes).Select(i => (byte)(value >> (8 * (bytes - 1 - i)))).ToArray();

    private static byte[] Slice(byte[] a, int start, int count) => a.Skip(start).Take(Math.Max(count, 0)).ToArray();

    private static string Hex(byte[] a) => string.Join(" ", a.Select(b => b.ToString("X2")));

    /// <summary>Reads frames (the first byte gives the length of the rest) and writes the replies.</summary>
    private void Loop()
    {
        var one = new byte[1];
        while (_run)
        {
            int first = ReadByte(one, 100);
            if (first <= 0)
            {
                continue;
            }

            var frame = new byte[first + 1];
            frame[0] = (byte)first;
            int n = 1;
            for (int b; n < frame.Length && (b = ReadByte(one, 300)) >= 0; n++)
            {
                frame[n] = (byte)b;
            }

            byte[] reply = n == frame.Length ? Handle(frame) : null;
            if (reply != null)
            {
                write(_fd, reply, (IntPtr)reply.Length);
            }
        }
    }

    private int ReadByte(byte[] buffer, int timeoutMs)
    {
        var pfd = new PollFd { Fd = _fd, Events = 1 };
        if (poll(ref pfd, 1, timeoutMs) <= 0)
        {
            return -1;
        }

        if ((pfd.Revents & 1) == 0 || (long)read(_fd, buffer, (IntPtr)1) != 1)
        {
            Thread.Sleep(timeoutMs); // hang-up or error: nothing to read now
            return -1;
        }

        return buffer[0];
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct PollFd
    {
        public int Fd;
        public short Events;
        public short Revents;
    }

    [DllImport("libc", SetLastError = true)]
    private static extern int open(string path, int flags);

    [DllImport("libc")]
    private static extern int close(int fd);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

    [DllImport("libc", SetLastError = true)]
    private static extern int poll(ref PollFd fds, uint count, int timeoutMs);
}

/*
 * Loads a PIN file onto a printer over its serial device. Update checks the file's fixed size,
 * parses it into PIN entries and keeps the port open while DoUpdate runs. DoUpdate asks for
 * permission, sends 1000 numbered packets of ten PINs each, then sends the running 16-bit checksum
 * for the target to confirm. WriteWrapper sets the device's read delay for one command and
 * restores it afterwards. MakePINPacket advances the PIN cursor and checksum passed by reference,
 * so resending a packet needs both rewound.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZenvoVo.Core;
using ZenvoVo.Core.Flashing;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Utilities;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.Phoenix.Internal;
using ZenvoVo.Phoenix.PhonePins;



namespace ZenvoVo.Phoenix.Flashing
{
    internal class PhoenixPINFlasher : BasePhoenixFlasher
    {
        private static readonly ILog Log = LogProvider.For<PhoenixPINFlasher>();


        /// <summary>
        /// Read delay used for every 47th packet in place of the usual 5 ms.
        /// </summary>
        private TimeSpan _mcf51Je256_1KFlashTime = TimeSpan.FromMilliseconds(80);

        public PhoenixPINFlasher(IProgressMonitor monitor)
        {
            // A null monitor is replaced by a DevNullMonitor, so later Monitor calls need no null
            // checks.
            if (monitor == null)
                monitor = new DevNullMonitor();

            this.Monitor = monitor;
        }

        public override async Task<ReturnCode> UpdateAsync()
        {
            // Runs the synchronous Update on a task started by the default task factory.
            return await Task.Factory.StartNew(() => this.Update());
        }

        public override ReturnCode Update()
        {
            // Only files of exactly 120006 bytes are accepted; null or any other length returns
            // Incompatible without touching the device.
            if (this.FileToFlash == null || this.FileToFlash.Length != 120006)
                return ReturnCode.Incompatible;

            Log.DebugFormat("Preparing to transmit PIN file. Size = {0} bytes", this.FileToFlash.Length);
            ReturnCode ret = ReturnCode.None;

            var reader = new PinUnPacker();
            var pins = reader.ParsePINFile(this.FileToFlash);
            if (!string.IsNullOrEmpty(reader.PinSerialNumber))
            {
                Log.Error("Failed to parse PIN file. That's all I know.");
                return ReturnCode.Incompatible;
            }

            Log.InfoFormat("PIN file parsed okay. PIN SN#: {0}", reader.PinSerialNumber);

            // Keeps the port open across all packets; the finally block clears the flag.
            SerialDevice.DoNotClosePort = true;
            var timer = new Stopwatch();
            timer.Start();
            try
            {
                // An exception is logged and reported as a failure, and ret then stays None. The
                // success message is reported only when DoUpdate returns Good.
                ret = DoUpdate(pins);
                timer.Stop();
                if (ret == ReturnCode.Good)
                    Monitor.ReportMessage("PINs Loaded Okay.\n\nFlash time total: {0:0.##} seconds", timer.Elapsed.TotalSeconds);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Error transmitting PINs: {0}", e.Message);
                Monitor.ReportFailure("Error transmitting PINs: {0}", e.Message);
            }
            finally
            {
                SerialDevice.DoNotClosePort = false;
            }

            return ret;
        }

        private ReturnCode DoUpdate(IList<byte[]> pinNumbers)
        {
            /*
             * First, we ask the hardware to give us permission to load some PINs
             */
            if (!RequestPermission())
                return ReturnCode.BadRequest;

            // One budget of 50 timeouts for the whole upload; Fail and BadRequest replies end it
            // at once.
            int attemptRetry = 50;
            ushort check = 0;
            double percent = 0;
            ushort packetNum = 1;
            ushort packetRetry = 0;
            // 1000 packets of 10 PINs read source entries 0 to 9999, so a shorter parsed list
            // makes the indexer in MakePINPacket throw.
            while (packetNum <= 1000)
            {
                // Saves the cursor and checksum before the packet is built so that a timeout can
                // rewind them.
                ushort firstPin = packetRetry, checkBefore = check;
                var packet = MakePINPacket(packetNum, pinNumbers, ref packetRetry, ref check);
                // Packets 47, 94, 141 and so on wait 80 ms for the reply; for example, packet 94
                // waits 80 ms and packet 95 waits 5 ms.
                var delay = packetNum % 47 == 0 ? _mcf51Je256_1KFlashTime : TimeSpan.FromMilliseconds(5);
                var response = WriteWrapper(packet, delay);
                if (response.GetPacketType() != PacketTypes.Ok)
                {
                    Log.ErrorFormat("Pin Flashing Failed at packet number {0}: {1}", packetNum, response.GetPacketType().GetEnumName());
                    switch (response.GetPacketType())
                    {
                        case PacketTypes.Fail:
                            return ReturnCode.BadResponse;

                        case PacketTypes.BadRequest:
                            return ReturnCode.ToManyRetries;

                        case PacketTypes.NoResponse:
                            Log.ErrorFormat("Packet timed out. {0} retries remaining.", attemptRetry);
                            // Post-decrement: 50 timeouts are retried and the 51st returns
                            // NoResponse.
                            if (attemptRetry-- == 0)
                            {
                                Log.Error("No more retries, giving up");
                                return ReturnCode.NoResponse;
                            }
                            Thread.SpinWait(2);
                            // The same packet is sent again, so its PINs and checksum are rewound.
                            packetRetry = firstPin;
                            check = checkBefore;
                            continue;

                        default:
                            return ReturnCode.None;
                    }
                }

                // Each acknowledged packet adds 0.001, so progress reaches about 1.0 after all
                // 1000.
                percent += 0.001;
                Monitor.ReportProgress(percent);
                packetNum++;
            }

            // The checksum sent covers only the PINs of acknowledged packets, because timed-out
            // ones were rewound.
            return VerifyChecksum(check);
        }

        private bool RequestPermission()
        {
            // Sends 0x7F 0x04 and parses the reply; a null parse result counts as a denial.
            var result = SerialDevice.SendCommand(0x7f, 0x04);

            PinFlashRequest flashRequest = ParserFactory.Instance.Create<PinFlashRequest>().Parse(result);

            if (flashRequest == null || flashRequest.Approved == false)
            {
                Log.Error("Target denied PIN flash request");
                Monitor.ReportFailure("You cannot load these PINs on this printer");
                return false;
            }

            Log.InfoFormat("Target accepted flash request: SN# {0}", flashRequest.SerialNumber);
            return true;
        }

        /// <summary>
        /// Builds 0x7F 0x05, the packet number from ToBytesBe, then ten stringified PINs. Every
        /// byte of each stringified PIN is added to the checksum, which wraps through the ushort
        /// cast; for example, 65530 plus 10 gives 4.
        /// </summary>
        private IPacket MakePINPacket(ushort packetNum, IList<byte[]> source, ref ushort curPin, ref ushort checksum)
        {
            IPacket packet = this.SerialDevice.PacketLanguage;
            packet.Add(0x7F);
            packet.Add(0x05);
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] tmp = packetNum.ToBytesBe();
                stream.Write(tmp, 0, tmp.Length);
                for (int i = 0; i < 10; i++)
                {
                    tmp = PinUnPacker.Stringify(source[curPin++]);
                    checksum = tmp.Aggregate(checksum, (current, b) => (ushort)(current + b));
                    stream.Write(tmp, 0, tmp.Length);
                }
                packet.Add(stream.ToArray());
            }
            return packet;
        }

        private ReturnCode VerifyChecksum(ushort expected)
        {
            byte[] val = expected.ToBytesBe();
            // Sends 0x7F 0x06 with the two bytes of the expected checksum from ToBytesBe; only an
            // Ok reply counts as a match.
            var response = SerialDevice.SendCommand(0x7f, 0x06, val[0], val[1]);

            Log.DebugFormat("PIN Checksum response: {0}", response.GetPacketType().GetEnumName());

            if (response.GetPacketType() != PacketTypes.Ok)
            {
                return ReturnCode.None;
            }

            return ReturnCode.Good;
        }

        private IPacket WriteWrapper(IPacket packet, TimeSpan readDelay)
        {
            // The read delay is never less than 5 ms. The device's previous ReadDelay is put back
            // after the call, also when it throws.
            readDelay = TimeSpan.FromMilliseconds(Math.Max(TimeSpan.FromMilliseconds(5).TotalMilliseconds, readDelay.TotalMilliseconds));
            TimeSpan delay = SerialDevice.ReadDelay;
            SerialDevice.ReadDelay = readDelay;
            try
            {
                return SerialDevice.SendCommand(packet);
            }
            finally
            {
                SerialDevice.ReadDelay = delay;
            }
        }
    }
}

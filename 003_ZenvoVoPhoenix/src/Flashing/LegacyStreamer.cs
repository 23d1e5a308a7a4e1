/*
 * Streams a list of legacy flash packets to a serial device one at a time and decides after each
 * reply what to send next. StreamFlashData first has FlashManager ask the target for permission,
 * then Start rewinds the packet list and yields the first packet. Each reply goes through
 * TrackResponse, which advances the list, resends the same packet, rewinds the list, or sets a
 * code that ends the loop. PerformCleanup then sends the exit command and restarts the port.
 * FlashManager holds the progress fraction and a single retry budget for the whole stream.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.Core.Utilities;
using ZenvoVo.IO.SerialDevice;
using ZenvoVo.Phoenix.Internal;

namespace ZenvoVo.Phoenix.Flashing
{
    class LegacyStreamer : PhoenixBaseStreamer
    {
        /// <summary>
        /// Sets the monitor and the model sent in the permission request; callers may overwrite
        /// FirmwareModel afterwards, before streaming.
        /// </summary>
        internal static LegacyStreamer Instance(IProgressMonitor monitor, PhoenixModels model)
        {
            var instance = new LegacyStreamer();
            instance.Monitor = monitor;
            instance.FirmwareModel = model;
            return instance;
        }

        public override ReturnCode StreamFlashData(LinkedArrayList packetList, ISerialDevice<IPacket> device)
        {
            // A new manager per call, so progress and the retry budget start fresh for each
            // stream.
            var manager = new FlashManager(this, packetList, device);

            var results = manager.RequestFlashPermission(this.FirmwareModel);
            // If permission is refused, the method returns before the port flag is set and before
            // any cleanup command is sent.
            if (results != ReturnCode.Good)
            {
                return results;
            }

            try
            {
                // Keeps the port open across the many SendCommand calls; the outer finally clears
                // the flag even if the loop throws.
                device.DoNotClosePort = true;

                Stopwatch timer = new Stopwatch();
                timer.Start();
                byte[] dataToSend = manager.Start();
                IPacket response = null;
                // Ends when TrackResponse hands back no further packet or sets a code other than
                // Good.
                while ((dataToSend != null) && (results == ReturnCode.Good))
                {
                    var send = new PhoenixPacket(dataToSend);
                    try
                    {
                        response = device.SendCommand(send);
                    }
                    catch (Exception e)
                    {
                        // A send that throws is treated like a missing reply: response becomes
                        // null, which TrackResponse counts as NoResponse.
                        PrintErrorStatus(FlashManager.GetDebugAddress(send), "Exception", e.Message);
                        response = null;
                    }
                    finally
                    {
                        // In finally so every sent packet is accounted for, both after a normal
                        // reply and after an exception.
                        dataToSend = manager.TrackResponse(send, response, out results);
                    }

                    // Sleep(0) yields the rest of the time slice to other ready threads between
                    // packets.
                    Thread.Sleep(0);
                }
                timer.Stop();
                Monitor.ReportMessage("Flash time total: {0:0.##} seconds", timer.Elapsed.TotalSeconds);
            }
            finally
            {
                device.DoNotClosePort = false;
            }

            // Cleanup runs whatever the loop's result; it gets the last code so it can report that
            // instead of a checksum failure.
            return manager.PerformCleanup(device, results);
        }


        public LegacyStreamer() { }
    }


    /// <summary>
    /// Holds the state of one stream: the packet list's cursor, the progress fraction, and a budget
    /// of 300 retries shared by all packets and never reset on success.
    /// </summary>
    class FlashManager
    {
        readonly ISerialDevice<IPacket> _device;
        readonly double _increment;
        readonly LinkedArrayList _packetList;
        readonly LegacyStreamer _streamer;
        double _progress;
        int _retries;

        public FlashManager(LegacyStreamer streamer, LinkedArrayList packetList, ISerialDevice<IPacket> device)
        {
            _streamer = streamer;
            _packetList = packetList;
            _device = device;
            _retries = 300;
            _progress = 0;
            // Each acknowledged packet adds 1/Count to progress; for example, 200 packets give
            // 0.005 per packet. An empty list gives an infinite increment under double division.
            _increment = 1.0d / _packetList.Count;
        }


        public byte[] Start()
        {
            // Rewinds the list so streaming always begins from its first packet.
            _packetList.Reset();
            return _packetList.Value;
        }

        public ReturnCode RequestFlashPermission(PhoenixModels model)
        {
            // Sends 0xF0 followed by the model byte; only an Ok reply grants permission.
            PhoenixPacket flashRequest = new PhoenixPacket(new byte[] { 0xF0, (byte)model });
            // Fallback reply used only if SendCommand throws; the catch adds 0xff to it before its
            // type is checked below.
            IPacket response = _device.PacketLanguage;

            try
            {
                response = _device.SendCommand(flashRequest);
            }
            catch (Exception)
            {
                response.Add(0xff);
            }

            if (response.GetPacketType() == PacketTypes.Ok)
            {
                return ReturnCode.Good;
            }

            if (response.GetPacketType() == PacketTypes.NoResponse)
            {
                _streamer.Monitor.ReportFailure("This printer is not responding to flash request.");
                return ReturnCode.NoResponse;
            }

            // Any reply type other than Ok or NoResponse, including the fallback packet, is
            // reported as incompatible firmware.
            _streamer.Monitor.ReportFailure("This firmware is not compatible with your printer.");
            return ReturnCode.Incompatible;
        }

        public ReturnCode PerformCleanup(ISerialDevice<IPacket> device, ReturnCode lastReported)
        {
            // Sends 0xF3; an Ok reply is taken as a passed checksum.
            PhoenixPacket exitFlashMode = new PhoenixPacket();
            exitFlashMode.Add(0xF3);
            IPacket result = device.SendCommand(exitFlashMode);
            if (result.GetPacketType() == PacketTypes.Ok)
            {
                device.Stop();
                // The delay doubles before each sleep, so restart attempts wait 40, 80, 160, 320
                // and 640 ms. The loop stops at the first successful Start, and Good is returned
                // even if all five attempts fail.
                int retryDelay = 20;
                int retries = 5;
                while (retries-- > 0)
                {
                    Thread.Sleep(retryDelay *= 2);
                    if (device.Start())
                    {
                        break;
                    }
                }

                _streamer.Monitor.ReportMessage("Checksum Okay");
                return ReturnCode.Good;
            }

            // Without an Ok reply, an earlier failure from the stream is returned in place of the
            // checksum message.
            if (lastReported != ReturnCode.Good)
            {
                return lastReported;
            }

            _streamer.Monitor.ReportFailure("Bad Checksum");
            return ReturnCode.InvalidChecksum;
        }



        public byte[] TrackResponse(IPacket sent, IPacket received, out ReturnCode code)
        {
            // Defaults to the current packet, so Fail and NoResponse leave the cursor where it is
            // and the same packet is resent.
            byte[] next = _packetList.Value;

            switch (received?.GetPacketType() ?? PacketTypes.NoResponse)
            {
                case PacketTypes.Ok:
                    // double.Epsilon is far below the precision of the sum, so in effect progress
                    // grows by the increment alone.
                    _progress += _increment + double.Epsilon;
                    _streamer.Monitor.ReportProgress(_progress);
                    next = _packetList.Next;
                    code = ReturnCode.Good;
                    break;

                case PacketTypes.Fail:
                case PacketTypes.NoResponse:
                    string msg = (received?.GetPacketType() ?? PacketTypes.NoResponse) == PacketTypes.NoResponse
                                     ? "No response from target"
                                     : "Target is rejecting data";
                    _streamer.PrintErrorStatus(GetDebugAddress(sent), msg);
                    // Post-decrement: with a budget of 300, the first 300 counted failures keep
                    // the code Good and the 301st ends the stream.
                    if (_retries-- == 0)
                    {
                        code = (received?.GetPacketType() ?? PacketTypes.NoResponse) == PacketTypes.NoResponse
                                   ? ReturnCode.NoResponse
                                   : ReturnCode.BadResponse;
                    }
                    else
                    {
                        code = ReturnCode.Good;
                    }
                    break;

                case PacketTypes.BadRequest:
                    _streamer.PrintErrorStatus(GetDebugAddress(sent), "Sequence Error");
                    // A sequence error draws on the same retry budget, rewinds the list and
                    // continues from Next after the reset.
                    code = _retries-- == 0 ? ReturnCode.ToManyRetries : ReturnCode.Good;
                    _packetList.Reset();
                    next = _packetList.Next;
                    break;

                default:
                    _streamer.PrintErrorStatus(GetDebugAddress(sent), "Unknown Flash Error");
                    // An unrecognised reply type sets None, which ends the loop at once.
                    code = ReturnCode.None;
                    break;
            }

            return next;
        }

        /// <summary>
        /// Takes the three bytes at offsets 1 to 3 of the unwrapped packet and converts them with
        /// BigEndianToUint; used only in error messages. A payload shorter than four bytes makes
        /// Array.Copy throw.
        /// </summary>
        public static uint GetDebugAddress(IPacket packet)
        {
            if (packet.IsPackaged)
            {
                packet = packet.ExtractPayload();
            }

            byte[] dataToSend = packet.GetBytes();
            byte[] address = new byte[3];
            Array.Copy(dataToSend, 0x01, address, 0, address.Length);
            return address.BigEndianToUint();
        }
    }
}

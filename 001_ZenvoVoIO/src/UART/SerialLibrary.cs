/*
 * Maps the lowercase option strings that SerialPortBuilder stores to System.IO.Ports enums, and
 * lists port names for a chosen serial library. Matching is exact and case-sensitive, so "One" or
 * "NONE" is rejected. A null or unknown string throws ArgumentException, which surfaces when
 * MsBasePort is constructed.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace ZenvoVo.IO.UART
{
    /// <summary>
    /// Static class used to abstract the underlining native Serial Port library
    /// </summary>
    public static class SerialLibrary
    {
        /// <summary>
        /// These are the values the SerialPortBuilder setters expect; the builder defaults use
        /// StopBits_One, Parity_None and Handshake_None.
        /// </summary>
        public const string Handshake_RequestToSend = "requesttosend";
        public const string Handshake_RequestToSendXonXoff = "requesttosendxonxoff";
        public const string Handshake_XonXoff = "xonxoff";
        public const string Handshake_None = "none";
        public const string StopBits_One = "one";
        public const string StopBits_OnePointFive = "onepointfive";
        public const string StopBits_Two = "two";
        public const string Parity_None = "none";
        public const string Parity_Even = "even";
        public const string Parity_Odd = "odd";
        public const string Parity_Mark = "mark";
        public const string Parity_Space = "space";

        /// <summary>
        /// Only SerialLibraries.Microsoft is handled, and any other value throws
        /// ArgumentOutOfRangeException. Port names come from SerialPort.GetPortNames and are then
        /// passed, with the filter, through PortFilter.FilterPortList.
        /// </summary>
        public static IEnumerable<string> GetAvailablePorts(PortFilters filter = PortFilters.None, SerialLibraries library = SerialLibraries.Microsoft)
        {
            IEnumerable<string> ports;
            switch (library)
            {
                case SerialLibraries.Microsoft:
                    ports = SerialPort.GetPortNames();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(library), library, null);
            }
            return PortFilter.FilterPortList(ports, filter);
        }

        /// <summary>
        /// For example, "requesttosendxonxoff" maps to Handshake.RequestToSendXOnXOff, while
        /// "RequestToSend" with capitals falls to the default and throws.
        /// </summary>
        internal static Handshake MS_StringToHandshake(string handshake)
        {
            switch (handshake)
            {
                case Handshake_None:
                    return Handshake.None;
                case Handshake_RequestToSend:
                    return Handshake.RequestToSend;
                case Handshake_RequestToSendXonXoff:
                    return Handshake.RequestToSendXOnXOff;
                case Handshake_XonXoff:
                    return Handshake.XOnXOff;
                default:
                    throw new ArgumentException($"Unknown handshake: {handshake}", nameof(handshake));
            }
        }
        /// <summary>
        /// Accepts exactly one, onepointfive or two; no string maps to StopBits.None, so it can
        /// never be selected.
        /// </summary>
        internal static StopBits MS_StringToStopBits(string stopBits)
        {
            switch (stopBits)
            {
                case StopBits_One:
                    return StopBits.One;
                case StopBits_OnePointFive:
                    return StopBits.OnePointFive;
                case StopBits_Two:
                    return StopBits.Two;
                default:
                    throw new ArgumentException($"Unknown stop bits: {stopBits}", nameof(stopBits));
            }
        }

        /// <summary>
        /// Each of the five Parity values has a string; for example, "mark" gives Parity.Mark.
        /// </summary>
        internal static Parity MS_StringToParity(string parity)
        {
            switch (parity)
            {
                case Parity_None:
                    return Parity.None;
                case Parity_Even:
                    return Parity.Even;
                case Parity_Odd:
                    return Parity.Odd;
                case Parity_Mark:
                    return Parity.Mark;
                case Parity_Space:
                    return Parity.Space;
                default:
                    throw new ArgumentException($"Unknown parity: {parity}", nameof(parity));
            }
        }
    }
}

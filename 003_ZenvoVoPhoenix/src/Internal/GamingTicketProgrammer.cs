/*
 * Sends a gaming ticket to the printer as one operation. The model's serialized header goes out
 * under command 0x5B, then each serialized line goes out under 0x5C. A closing 0x59 command with
 * no payload is sent afterward whether those sends succeeded or not. Each reply becomes a
 * ReturnCode through BasePrinter.TranslatePacketResponse, and the first code that is not ACK is
 * the result.
 */
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Transport;
using ZenvoVo.Phoenix.GamingTicket;
using System;
using System.Collections.Generic;

namespace ZenvoVo.Phoenix.Internal
{
    internal class GamingTicketProgrammer
    {
        private static readonly ILog Log = LogProvider.For<PhoenixPrinter>();

        private readonly BasePrinter _printer;

        public GamingTicketProgrammer(BasePrinter printer)
        {
            _printer = printer ?? throw new ArgumentNullException(nameof(printer));
        }

        public ReturnCode WriteTicket(GamingTicketModel model)
        {
            if (model == null)
            {
                return ReturnCode.NullTicket;
            }

            // Serialize and GetEnumerator run before the try, so an exception from either one
            // reaches the caller and the closing 0x59 command is never sent.
            byte[] header = model.Serialize();
            ReturnCode rc;
            using (IEnumerator<GamingTicketLine> lines = model.Lines.GetEnumerator())
            {
                try
                {
                    IPacket resp = _printer.SendRaw(_printer.WorstCaseDelay, 0x5B, header);
                    rc = BasePrinter.TranslatePacketResponse(resp);

                    // The ACK test comes first, so a reply that is not ACK ends the loop before
                    // the next line is fetched, and no later lines are sent.
                    while (rc == ReturnCode.ACK && lines.MoveNext())
                    {
                        byte[] bytes = lines.Current?.Serialize();
                        // Null lines, and lines that serialize to nothing, are skipped without a
                        // send, so rc keeps the previous ACK.
                        if (bytes == null || bytes.Length == 0)
                        {
                            continue;
                        }

                        resp = _printer.SendRaw(_printer.WorstCaseDelay, 0x5C, bytes);
                        rc = BasePrinter.TranslatePacketResponse(resp);
                    }

                    Log.InfoFormat("Ticket setup parameters finished with return code: {0}", rc.GetEnumName());
                }
                catch (Exception ex)
                {
                    Log.InfoFormat("Failed to write ticket configuration: {0}", ex.Message);
                    // An exception from any send or translation is reported as UnknownError
                    // instead of being thrown.
                    rc = ReturnCode.UnknownError;
                }
                finally
                {
                    _printer.SendRaw(0x59, Array.Empty<byte>()); // end operation 
                }
            }

            return rc;
        }

        public GamingTicketModel ReadTicket(GamingTicketTypes type)
        {
            throw new NotImplementedException("ReadTicket is not implemented on most firmware. " +
                "Instead, we use serialized configuration files since the fw implementation is " +
                "so difficult.");
        }
    }
}

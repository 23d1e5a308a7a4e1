/*
 * Frames, checks and classifies packets in two printer wire formats. PhoenixPacket wraps a payload
 * as size, inverted size, payload and checksum. PhoenixBootloaderPacket uses length, payload and
 * checksum. Both accept single-byte replies such as 0xAA and 0xAC. Package adds the framing in
 * place and sets IsPackaged. Validate checks a received frame and sets IsPackaged when it passes.
 * ExtractPayload returns a new, unpackaged packet with the framing stripped.
 */
using System;
using System.Collections.Generic;
using ZenvoVo.Core;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.Phoenix.Internal
{
    internal class PhoenixBootloaderPacket : PhoenixPacket
    {
        public PhoenixBootloaderPacket()
        {
        }

        public PhoenixBootloaderPacket(byte[] p) : base(p)
        {
        }

        public override bool Validate()
        {
            if (Count == 0)
            {
                return false; // nothing to validate
            }

            if (Count == 1)
            {
                return base.Validate(); // single byte response
            }

            // The first byte must equal Count - 1, so it counts every byte except the checksum:
            // {03 01 02 06} has 3 with Count 4.
            if (this[0] != Count - 1)
            {
                return false; // quick invalidation
            }

            // The checksum is the byte-wrapped sum of all bytes before it: 03+01+02 = 06.
            byte checksum = this[Count - 1];
            byte calcChecksum = this[0];
            for (int i = 1; i < Count - 1; i++)
            {
                calcChecksum += this[i];
            }

            bool isValid = calcChecksum == checksum;
            IsPackaged = isValid;
            return isValid;
        }

        public override IPacket Package()
        {
            if (Count == 0)
            {
                return this;
            }

            // length counts the length byte plus the payload. A payload {01 02} gives length 3,
            // and once the checksum is added the frame is {03 01 02 06}.
            var length = (byte)(Count + 1);

            // frame data
            Insert(0, new[] { length });

            // checksum
            byte checksum = length;
            for (int i = 1; i < length; i++)
            {
                checksum += this[i];
            }

            Add(new[] { checksum });

            IsPackaged = true;
            return this;
        }

        public override IPacket ExtractPayload()
        {
            if (!Validate() || !IsPackaged)
            {
                return this;
            }

            var data = new List<byte>();
            // Copying starts at index 2 and stops before index this[0]. The length byte, the byte
            // after it and the checksum are all left out, so {03 01 02 06} yields {02}.
            for (var i = 2; i < this[0]; i++)
            {
                data.Add(this[i]);
            }

            var p = new PhoenixBootloaderPacket(data.ToArray()) { IsPackaged = false };
            return p;
        }

        public override PacketTypes GetPacketType()
        {
            if (!Validate())
            {
                return PacketTypes.Invalid;
            }

            // Only a single byte is an ACK or NAK; in a longer frame byte 0 is the length.
            if (Count == 1 && this[0] == 0xAA)
            {
                return PacketTypes.ACK;
            }

            if (Count == 1 && this[0] == 0xAC)
            {
                return PacketTypes.NAK;
            }

            // A valid two-byte frame is a length of 1 followed by its checksum, {01 01}, and it
            // counts as an ACK.
            if (Count == 2)
            {
                return PacketTypes.ACK;
            }

            // Single bytes 0xAB and 0xFF pass the base validation but match no case above, so they
            // are classed as Normal.
            return PacketTypes.Normal;
        }

        // a single byte ACK or NAK response is allowed
        public override bool
            IsThisViolatingBasicPacketingLogicButWellAllowItAnyways(IPacket packet) =>
                Count == 1 && (this[0] == 0xAA || this[0] == 0xAC);
    }

    internal class PhoenixPacket : BasePacket
    {
        public PhoenixPacket() : this(new byte[0])
        {
        }

        public PhoenixPacket(byte[] data) : base(data)
        {
            HeaderSize = 2;
        }

        public sealed override int HeaderSize { get; protected set;  }

        public override bool Validate()
        {
            byte[] bytes = GetBytes();
            if (bytes.Length == 1)
            {
                byte singles = bytes[0];
                switch (singles)
                {
                    case 0xAA: // ACK
                    case 0xAC: // NAK
                    case 0xAB: // ACK Repeat
                    case 0xFF:
                        // valid!
                        return true;
                    default:
                        // invalid assumptions!
                        return false;
                }
            }

            // header min bytes required
            if (Count < 0 + 1 + 1 + 1 + 1)
            {
                return false;
            }

            byte size = bytes[0];
            byte inverse = bytes[1];
            // The second byte must be the bitwise complement of the first, so the pair always sums
            // to 0xFF: 0x04 pairs with 0xFB.
            if ((byte)(size + inverse) != 0xFF)
            {
                return false; // we're not aligned, we have a slight problem
            }

            if (size > bytes.Length - 1)
            {
                return false; // invalid size
            }

            // The last byte is compared with the byte-wrapped sum of the first size bytes, which
            // covers the two header bytes and the payload.
            byte cs = bytes[Count - 1];

            byte calcChecksum = 0;
            for (int i = 0; i < size; i++)
            {
                calcChecksum += bytes[i];
            }

            if (cs != calcChecksum)
            {
                return false; // invalid checksum
            }

            IsPackaged = true;
            return true;
        }

        public override IPacket Package()
        {
            // size counts the two header bytes and the payload but not the checksum. Payload {10
            // 20} gives size 4, inverse 0xFB and checksum (04+FB+10+20) & 0xFF = 0x2F, making the
            // frame {04 FB 10 20 2F}.
            var size = (byte)(Count + 2);

            // size & inverse
            var inverse = (byte)~size;
            byte cs = 0;

            Insert(0, new[] { size, inverse });

            byte[] bytes = GetBytes();
            for (int i = 0; i < size; i++)
            {
                byte b = bytes[i];
                cs += b;
            }

            Add(new[] { cs }); // checksum

            IsPackaged = true;
            return this;
        }

        public override IPacket ExtractPayload()
        {
            // ACK, NAK, repeat and empty packets have no framing to strip, so they are returned as
            // they are.
            if (GetPacketType() != PacketTypes.Normal)
            {
                return this;
            }

            if (!IsPackaged || !Validate())
            {
                return new PhoenixPacket(GetBytes());
            }

            // Count - 3 removes the two header bytes and the checksum, so {04 FB 10 20 2F} yields
            // {10 20}.
            int size = Count - 3; // minus header size and checksum size
            var payload = new byte[size];
            Array.Copy(GetBytes(), 2, payload, 0, payload.Length);

            var p = new PhoenixPacket(payload) { IsPackaged = false };
            return p;
        }

        public override PacketTypes GetPacketType()
        {
            if (IsEmpty)
            {
                return PacketTypes.Empty;
            }

            if (Count > 1)
            {
                return PacketTypes.Normal;
            }

            // a single byte can be one of:
            // FF    => Waiting on user input
            // AA    => ACK
            // AC    => NAK
            // AB    => ACK Repeat

            byte[] bytes = GetBytes();

            switch (bytes[0])
            {
                case 0xAA:
                    return PacketTypes.ACK;
                case 0xAC:
                    return PacketTypes.NAK;
                case 0xFF:
                    return PacketTypes.Empty;
                case 0xAB:
                    return PacketTypes.ByteRepeat;
                default:
                    return PacketTypes.Normal;
            }
        }

        public override int GetExpectedPayloadSize()
        {
            // Important for reads to establish the first packet read should be 4 bytes
            if (Count <= 0 || this[0] <= 0)
            {
                return -1;
            }

            // The size byte leaves out the checksum, so a full frame is one byte longer than this
            // value, for example 4 for a 5-byte frame.
            return this[0];
        }

        public override bool IsSingleByteResponse()
        {
            var packetType = GetPacketType();

            // 0xFF is classed as Empty, so it is not counted as a single-byte reply.
            return packetType == PacketTypes.ACK || packetType == PacketTypes.NAK
                || packetType == PacketTypes.ByteRepeat;
        }
    }
}

using System;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.File
{
	/// <summary>
	/// Converts raw packet bytes into the bytes the writers store. Text forms come out as ASCII
	/// bytes.
	/// </summary>
	public class PacketFormatter : IPacketFormatter<IPacket>
	{
		/// <summary>
		/// Gets or sets the byte conversion type.
		/// </summary>
		public ByteConversionTypes ConversionType { get; set; }

		/// <summary>
		/// Delimiter based formatted to a byte array based upon <see cref="ByteConversionTypes" />.
		/// <see cref="ByteConversionTypes.ASCII" /> and <see cref="ByteConversionTypes.FormattedDecimalString" />
		/// using ASCII representation format bytes.
		/// </summary>
		/// <param name="packet"></param>
		/// <param name="delimiter"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public virtual byte[] Format(IPacket packet, string delimiter)
		{
			// A packet goes through the same conversion as the byte[] overload.
			return Format(packet.GetBytes(), delimiter);
		}

		/// <summary>
		/// Delimiter based formatted to a byte array based upon <see cref="ByteConversionTypes" />.
		/// <see cref="ByteConversionTypes.ASCII" /> and <see cref="ByteConversionTypes.FormattedDecimalString" />
		/// using ASCII representation format bytes.
		/// </summary>
		/// <param name="bytes"></param>
		/// <param name="delimiter"></param>
		/// <returns></returns>
		public virtual byte[] Format(byte[] bytes, string delimiter)
		{
			switch (ConversionType)
			{
				// None returns the input array itself rather than a copy.
				case ByteConversionTypes.None:
					return bytes;
				// FormattedDecimalString is produced by ByteArrayToBCDString, while Dec uses
				// ByteArrayToDecString.
				case ByteConversionTypes.FormattedDecimalString:
					return bytes.ByteArrayToBCDString(delimiter).ToByteArray(ByteConversionTypes.ASCII);
				case ByteConversionTypes.Dec:
					return bytes.ByteArrayToDecString(delimiter).ToByteArray(ByteConversionTypes.ASCII);
				case ByteConversionTypes.Hex:
					return bytes.ByteArrayToHexString(delimiter).ToByteArray(ByteConversionTypes.ASCII);
				// Both spellings of the ASCII member share one branch. A byte above 0x7F has no ASCII
				// character, so it is written as \xXX with its hex code.
				case ByteConversionTypes.Ascii:
				case ByteConversionTypes.ASCII:
					return string.Join(delimiter, bytes.Select(b => b < 0x80 ? ((char) b).ToString() : $"\\x{b:X2}"))
						.ToByteArray(ByteConversionTypes.ASCII);
				// Any other ConversionType value throws instead of passing the bytes through.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}
	}
}

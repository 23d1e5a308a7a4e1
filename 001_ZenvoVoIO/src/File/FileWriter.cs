using System;
using System.IO;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.File
{
	/// <summary>
	/// Writes each packet by opening the file in append mode, so output builds up across calls and
	/// across instances that share a path.
	/// </summary>
	public class FileWriter : IWriter
	{
		public FileWriter(FileFormats format, string filePath)
		{
			Format = format;

			FilePath = filePath;
			Visualizer = new PacketFormatter();

			// The format sets both the byte conversion and whether a newline follows each packet.
			// BIN writes raw bytes with no separator, and any other format value throws.
			switch (format)
			{
				case FileFormats.PIN:
					Visualizer.ConversionType = ByteConversionTypes.ASCII;
					AutoNewline = true;
					break;
				case FileFormats.BIN:
					Visualizer.ConversionType = ByteConversionTypes.None;
					AutoNewline = false;
					break;
				case FileFormats.CSV:
				case FileFormats.TSV:
				case FileFormats.TXT:
					Visualizer.ConversionType = ByteConversionTypes.Hex;
					AutoNewline = true;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(format), format, null);
			}
		}

		/// <summary>
		/// Gets the format.
		/// </summary>
		public FileFormats Format { get; }

		/// <summary>
		/// Gets the path for the file.
		/// </summary>
		public string FilePath { get; }

		/// <summary>
		/// Gets or sets the text appended before any <see cref="IPacket"/> arriving in the <see cref="IWriter.WriteRx"/> method.
		/// </summary>
		public string RxPrefix { get; set; }

		/// <summary>
		/// Gets or sets the text appended before any <see cref="IPacket"/> arriving in the <see cref="IWriter.WriteTx"/> method.
		/// </summary>
		public string TxPrefix { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to append a newline when writing to file.
		/// </summary>
		public bool AutoNewline { get; set; }

		/// <summary>
		/// Gets the newline byte array.
		/// </summary>
		protected byte[] NewLineBytes => (byte[]) _newLineBytes.Clone();

		/// <summary>
		/// The conversion function to use will be chosen in the constructor based on the file type.
		/// </summary>
		public IPacketFormatter<IPacket> Visualizer { get; set; }

		public void WriteRx(IPacket packet)
		{
			// The lock covers formatting and writing, so within this instance one packet's prefix,
			// data and newline never interleave with another's.
			lock (SyncLock)
			{
				var newBytes = Visualizer.Format(packet, FileFormat.GetDelimiter(Format));
				// A null or empty prefix writes nothing before the packet.
				var pre = string.IsNullOrEmpty(RxPrefix) ? null : RxPrefix.ToByteArray(ByteConversionTypes.ASCII);

				Write(newBytes, pre);
			}
		}

		public void WriteTx(IPacket packet)
		{
			lock (SyncLock)
			{
				var newBytes = Visualizer.Format(packet, FileFormat.GetDelimiter(Format));
				var pre = string.IsNullOrEmpty(TxPrefix) ? null : TxPrefix.ToByteArray(ByteConversionTypes.ASCII);

				Write(newBytes, pre);
			}
		}


		public void WriteRx(byte[] packet)
		{
			lock (SyncLock)
			{
				var newBytes = Visualizer.Format(packet, FileFormat.GetDelimiter(Format));
				var pre = string.IsNullOrEmpty(RxPrefix) ? null : RxPrefix.ToByteArray(ByteConversionTypes.ASCII);
				Write(newBytes, pre);
			}
		}

		public void WriteTx(byte[] packet)
		{
			lock (SyncLock)
			{
				var newBytes = Visualizer.Format(packet, FileFormat.GetDelimiter(Format));
				var pre = string.IsNullOrEmpty(TxPrefix) ? null : TxPrefix.ToByteArray(ByteConversionTypes.ASCII);

				Write(newBytes, pre);
			}
		}

		protected virtual void Write(byte[] data, byte[] prefix = null)
		{
			// The stream is opened and disposed for each packet, so the bytes are handed to the
			// file before the call returns. The file is created if it is missing.
			using (var fs = new FileStream(FilePath, FileMode.Append))
			{
				if (prefix != null)
				{
					fs.Write(prefix, 0, prefix.Length);
				}

				fs.Write(data, 0, data.Length);

				if (AutoNewline)
				{
					fs.Write(_newLineBytes, 0, _newLineBytes.Length);
				}
			}
		}

		/// <summary>
		/// This is encoded once from Environment.NewLine, so each packet ends with CR LF on this
		/// platform.
		/// </summary>
		private readonly byte[] _newLineBytes = System.Text.Encoding.ASCII.GetBytes(Environment.NewLine);
		protected readonly object SyncLock = new object();
	}
}

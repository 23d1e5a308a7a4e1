/*
 * Collects the same formatted output as FileWriter in a memory stream instead of opening the file
 * on each write. Write replaces the file write, and DumpToFile or DumpToBuffer hands out what has
 * built up and then empties the stream. All three hold SyncLock.
 */
using System;
using System.IO;
using ZenvoVo.Core.Transport;

namespace ZenvoVo.IO.File
{
    public class MemoryWriter : FileWriter
    {
        private readonly Stream _mStream;

        public MemoryWriter(FileFormats format, string finalPath = "")
            : base(format, finalPath)
        {
            _mStream = new MemoryStream();
        }

        public void DumpToFile()
        {
            lock (SyncLock)
            {
                // FileMode.Create replaces any earlier file, so each dump holds only the data
                // written since the previous dump.
                using (var file = new FileStream(FilePath, FileMode.Create))
                {
                    _mStream.Position = 0;
                    _mStream.CopyTo(file);
                }

                _mStream.SetLength(0);
            }
        }

        public byte[] DumpToBuffer()
        {
            lock (SyncLock)
            {
                // Position marks the end of the data, since Write only appends; after 10 bytes are
                // written, the buffer is 10 bytes.
                var buffer = new byte[_mStream.Position];
                _mStream.Position = 0;
                _mStream.Read(buffer, 0, buffer.Length);
                _mStream.SetLength(0);

                return buffer;
            }
        }

        protected override void Write(byte[] data, byte[] prefix = null)
        {
            lock (SyncLock)
            {
                if (prefix != null)
                {
                    _mStream.Write(prefix, 0, prefix.Length);
                }

                _mStream.Write(data, 0, data.Length);

                if (AutoNewline)
                {
                    _mStream.Write(NewLineBytes, 0, NewLineBytes.Length);
                }
            }
        }
    }
}

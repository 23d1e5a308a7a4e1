/*
 * Turns a pin file into 10000 blocks of 12 bytes. A private byte transform first rewrites the
 * first 120006 bytes. ParsePINFile then reads the blocks, taking one extra check byte after each
 * of the first six: 10000 × 12 + 6 = 120006.
 */
using System.Collections.Generic;
using System.Linq;
using ZenvoVo.Core;
using ZenvoVo.Core.Format;

namespace ZenvoVo.Phoenix.PhonePins
{
    internal class PinUnPacker
    {
        public PinUnPacker()
        {
            PinSerialNumber = "Invalid";
        }

        public string PinSerialNumber { get; private set; }

        public IList<byte[]> ParsePINFile(BinaryFile file)
        {
            byte[] newData = Deobfuscate(file.GetData());

            var buildStack = new Stack<byte[]>();
            var byteStack = new Stack<byte>();
            var verifyByteStack = new List<byte>();

            int index = 0;
            int counter = 0;

            while (counter < 10000)
            {
                for (int j = 0; j < 12; j++)
                {
                    byteStack.Push(newData[index++]);
                }

                // Stack.ToArray returns the last pushed byte first, so each block is stored
                // reversed, and buildStack.ToList likewise lists the last block first.
                buildStack.Push(byteStack.ToArray());
                byteStack.Clear();

                if (counter < 6)
                {
                    verifyByteStack.Add(newData[index++]);
                }

                counter++;
            }

            // PinSerialNumber becomes an empty string only when all six check bytes are zero;
            // otherwise it stays "Invalid".
            PinSerialNumber = verifyByteStack.SequenceEqual(new byte[6]) ? string.Empty : "Invalid";

            return buildStack.ToList();
        }

        public static byte[] Stringify(IEnumerable<byte> data)
        {
            long value = 0;
            long scale = 1;
            foreach (byte entry in data.Reverse())
            {
                // Bytes are weighted as decimal digits, most significant first, so {1, 2, 3} gives
                // 123 and formats as 000000007B.
                value += scale * entry;
                scale *= 10;
            }

            string hex = $"{value:X10}";

            return hex.ToByteArray(ByteConversionTypes.Hex);
        }

        private static byte[] Deobfuscate(IReadOnlyList<byte> data)
        {
            var newData = new byte[data.Count];

            for (int i = 0; i < 120006; i++)
            {
                byte entry = data[i];

                // Each step wraps modulo 256, so 0 becomes 23, then 232 after the complement, then
                // 22.
                entry += 23;
                entry = (byte)~entry;
                entry -= 210;

                newData[i] = entry;
            }

            return newData;
        }
    }
}

/*
 * Reads a 32-byte revision block into a Revlev. The block holds one byte for the major version,
 * one ignored byte, two characters for the minor version, three for the model and twenty-five for
 * the firmware revision: 1+1+2+3+25 = 32.
 */
using System;
using System.IO;
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    internal class RevlevParser : BaseModelParser<Revlev>
    {
        public override Revlev Parse(byte[] data)
        {
            // Any other length gives a default Revlev rather than null.
            if (data.Length != 32)
            {
                return new Revlev();
            }

            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms))
                {
                    // versionMajor
                    var vMajorBytes = br.ReadBytes(1);
                    string vMajorString = vMajorBytes.ByteArrayToASCIIString(", ");
                    br.ReadByte();

                    // versionMinor
                    var vMinorBytes = br.ReadBytes(2);
                    string vMinorString = vMinorBytes.ByteArrayToASCIIString("");

                    // model
                    var modelBytes = br.ReadBytes(3);
                    string modelString = modelBytes.ByteArrayToASCIIString("");

                    // firmware revision
                    var firmBytes = br.ReadBytes(25);
                    string firmString = firmBytes.ByteArrayToASCIIString("").TrimEnd();

                    // Both version fields must parse as integers, for example "5" and "03" give 5
                    // and 3; otherwise the default Revlev is returned.
                    bool majorValid = int.TryParse(vMajorString, out var vMajor);
                    bool minorValid = int.TryParse(vMinorString, out var vMinor);
                    if (!majorValid || !minorValid)
                    {
                        return new Revlev(); // return invalid
                    }

                    return new Revlev(vMajor, vMinor, modelString, firmString);
                }
            }
        }
    }
}

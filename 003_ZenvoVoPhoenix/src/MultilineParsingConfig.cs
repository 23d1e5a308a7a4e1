/*
 * Holds the multiline-parsing settings (a pre-parse flag and key, plus up to four duplicate keys)
 * and converts them to and from fixed-width bytes. Both constructors run Validate, so a key that
 * is too long or not ASCII makes construction throw ArgumentException. Serialize writes a 33-byte
 * block and SerializeDupes writes a separate 48-byte block for keys 2 to 4.
 * MultilineParsingConfigParser reads the first block, and also the second when 48 more bytes
 * follow it. Zero padding is trimmed on read, so a key that was null comes back as an empty
 * string.
 */
using Newtonsoft.Json;
using ZenvoVo.Core;
using ZenvoVo.Core.Logging;
using System;
using System.Linq;

namespace ZenvoVo.Phoenix
{
    public class MultilineParsingConfig : IParseable
    {
        /// <summary>
        /// Sets only the first duplicate key; keys 2 to 4 stay null, which Validate skips and
        /// SerializeDupes leaves as zero bytes.
        /// </summary>
        public MultilineParsingConfig(bool preParsingEnabled = false, string preParsingKey = null, string duplicateKey1 = null)
        {
            PreParsingEnabled = preParsingEnabled;
            PreParsingKey = preParsingKey;
            DuplicateKey1 = duplicateKey1;

            Validate();
        }

        /// <summary>
        /// Json.NET uses this constructor, so all four duplicate keys are read from JSON, the first
        /// under the name "DuplicateKey".
        /// </summary>
        [JsonConstructor]
        public MultilineParsingConfig(bool preParsingEnabled = false, string preParsingKey = null, string duplicateKey1 = null, string duplicateKey2 = null, string duplicateKey3 = null, string duplicateKey4 = null)
        {
            PreParsingEnabled = preParsingEnabled;
            PreParsingKey = preParsingKey;
            DuplicateKey1 = duplicateKey1;
            DuplicateKey2 = duplicateKey2;
            DuplicateKey3 = duplicateKey3;
            DuplicateKey4 = duplicateKey4;

            Validate();
        }

        public bool PreParsingEnabled { get; }
        public string PreParsingKey { get; }

        [JsonProperty("DuplicateKey")]
        public string DuplicateKey1 { get; }

        public string DuplicateKey2 { get; }
        public string DuplicateKey3 { get; }
        public string DuplicateKey4 { get; }

        /// <summary>
        /// Byte 0 is 1 or 0 for the flag, bytes 1-16 hold the pre-parse key and bytes 17-32 the
        /// first duplicate key, one byte per char with the rest left zero; e.g. key "AB" fills
        /// bytes 1 and 2 and leaves 3-16 zero. Validate keeps keys to 16 ASCII chars or fewer, so
        /// the loops stay in bounds and the casts lose no bits.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] preParseBytes = new byte[16];
            if (PreParsingKey != null)
            {
                for (int i = 0; i < PreParsingKey.Length; i++)
                {
                    preParseBytes[i] = (byte)PreParsingKey[i];
                }
            }

            byte[] dupeBytes = new byte[16];
            if (DuplicateKey1 != null)
            {
                for (int i = 0; i < DuplicateKey1.Length; i++)
                {
                    dupeBytes[i] = (byte)DuplicateKey1[i];
                }
            }

            return new byte[] { (byte)(PreParsingEnabled == true ? 1 : 0) }.Concat(preParseBytes).Concat(dupeBytes);
        }

        public byte[] SerializeDupes()
        {
            // Three 16-byte slots at offsets 0, 16 and 32 hold keys 2, 3 and 4; a null key leaves
            // its slot all zero.
            byte[] dupeBytes = new byte[16 * 3];

            if (DuplicateKey2 != null)
            {
                for (int i = 0; i < DuplicateKey2.Length; i++)
                {
                    dupeBytes[i] = (byte)DuplicateKey2[i];
                }
            }

            if (DuplicateKey3 != null)
            {
                for (int i = 0; i < DuplicateKey3.Length; i++)
                {
                    dupeBytes[i + 16] = (byte)DuplicateKey3[i];
                }
            }

            if (DuplicateKey4 != null)
            {
                for (int i = 0; i < DuplicateKey4.Length; i++)
                {
                    dupeBytes[i + 32] = (byte)DuplicateKey4[i];
                }
            }

            return dupeBytes;
        }

        private static readonly ILog Log = LogProvider.For<SentryPayoutConfig>();

        /// <summary>
        /// The duplicate keys are optional: a null or empty key passes, and a non-empty key must be
        /// 16 chars or fewer with every char below 128 (ASCII).
        /// </summary>
        private void Validate()
        {
            if (!string.IsNullOrEmpty(DuplicateKey1))
            {
                if (DuplicateKey1.Length > 16 || !DuplicateKey1.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }
            if (!string.IsNullOrEmpty(DuplicateKey2))
            {
                if (DuplicateKey2.Length > 16 || !DuplicateKey2.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }
            if (!string.IsNullOrEmpty(DuplicateKey3))
            {
                if (DuplicateKey3.Length > 16 || !DuplicateKey3.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }
            if (!string.IsNullOrEmpty(DuplicateKey4))
            {
                if (DuplicateKey4.Length > 16 || !DuplicateKey4.All(c => c < 128))
                {
                    Log.Error("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                    throw new ArgumentException("Duplicate keyword must be ASCII characters only and have length between 1 and 16 inclusive.");
                }
            }

            // The pre-parse key may be null or empty only when pre-parsing is disabled; a key that
            // is given is checked either way, since Serialize writes it.
            if (!PreParsingEnabled && string.IsNullOrEmpty(PreParsingKey))
            {
                return;
            }

            // Reached only when pre-parsing is enabled or a key was given: enabled with a null or
            // empty key fails here and throws, while disabled with "ABC" passes.
            if (!string.IsNullOrEmpty(PreParsingKey) && PreParsingKey.Length <= 16 && PreParsingKey.All(c => c < 128))
            {
                return;
            }

            Log.Error("Pre-parsing Keywords must be non-null, ASCII characters only, and have length between 1 and 16 inclusive.");
            throw new ArgumentException("Pre-parsing Keywords must be non-null, ASCII characters only, and have length between 1 and 16 inclusive.");
        }
    }

    internal class MultilineParsingConfigParser : BaseModelParser<MultilineParsingConfig>
    {
        /// <summary>
        /// Reads the layout written by Serialize, optionally followed by the SerializeDupes block.
        /// </summary>
        public override MultilineParsingConfig Parse(byte[] data)
        {
            if (data == null || data.Length < 33)
            {
                return null;
            }

            // Only a flag byte of exactly 1 counts as enabled; any other value reads as disabled.
            bool preParsingEnabled = data.Slice(0, 1).First() == 1;
            byte[] preParsingBytes = data.Slice(1, 16);
            // Trimming the zero padding turns an unset field into an empty string, which Validate
            // accepts wherever an empty key is allowed.
            string preParsingString = preParsingBytes.ByteArrayToASCIIString().Trim(new[] { '\0' });
            byte[] dupeBytes = data.Slice(17, 16);
            string dupeString = dupeBytes.ByteArrayToASCIIString().Trim(new[] { '\0' });

            // With a full 48 bytes at offset 33, keys 2 to 4 are read from them. Any exception
            // here, including an ArgumentException from validating those keys, is swallowed, and
            // the config is rebuilt below from the first 33 bytes alone.
            try
            {
                var possibleDupes = data.Slice(33, 16 * 3);
                if (possibleDupes.Length == 16 * 3)
                {
                    return ParseDupes(preParsingEnabled, preParsingString, dupeString, data.Slice(33, 16 * 3));
                }
            }
            catch
            {
                //Ignore the catch, we will return early anyway none dupe existing models.
            }

            // This call is outside the try, so a validation error in the flag, the pre-parse key
            // or the first duplicate key is thrown to the caller.
            return new MultilineParsingConfig(preParsingEnabled, preParsingString, dupeString);
        }

        /// <summary>
        /// Returns null for anything but exactly 48 bytes; the first three arguments come from the
        /// already-parsed first block.
        /// </summary>
        public MultilineParsingConfig ParseDupes(bool preparse, string parseKey, string dupekey, byte[] data)
        {
            if (data == null || data.Length != 16 * 3)
            {
                return null;
            }

            var dupes = data.Slice(0, 16);
            var dupeString2 = dupes.ByteArrayToASCIIString().Trim(new[] { '\0' });

            dupes = data.Slice(16, 16);
            var dupeString3 = dupes.ByteArrayToASCIIString().Trim(new[] { '\0' });

            dupes = data.Slice(32, 16);
            var dupeString4 = dupes.ByteArrayToASCIIString().Trim(new[] { '\0' });

            return new MultilineParsingConfig(preparse, parseKey, dupekey, dupeString2, dupeString3, dupeString4);
        }
    }
}

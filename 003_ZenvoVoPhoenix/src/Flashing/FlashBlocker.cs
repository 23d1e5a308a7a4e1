namespace ZenvoVo.Phoenix.Flashing
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using ZenvoVo.Core.Logging;

    /// <summary>
    /// Class FlashBlocker.
    /// </summary>
    public static class FlashBlocker
    {

        #region Constants and Fields
        /// <summary>
        /// The unv108
        /// </summary>
        private static string _unv108 = "phoenix_unv_108.ptix";

        /// <summary>
        /// The _logger
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #endregion
        #region Properties

        /// <summary>Gets the block list.</summary>
        /// <value>The block list.</value>
        private static Dictionary<Specials, string> BlockList { get; set; } = new Dictionary<Specials, string>
            {
                { Specials.U23, _unv108 },
                { Specials.SEN2, _unv108 }
            };

        /// <summary>Gets the hashes.</summary>
        /// <value>The hashes.</value>
        private static Dictionary<string, string> Hashes { get; set; } = new Dictionary<string, string>
            {
                { _unv108, "75292ACA719C5DD06962075E3BB3A1720699294E9A853A9E9C3BDE3D2E35A8F1" }
            };
        #endregion

        #region API

        /// <summary>Tests whether the selected revision can be flashed with the reported bug</summary>
        /// <param name="revlev">The revlev.</param>
        /// <param name="filepath">The filepath.</param>
        /// <returns><c>true</c> if this instance can flash the specified revlev; otherwise, <c>false</c>.</returns>
        public static bool CanFlash(Revlev revlev, string filepath)
        {
            var special = PhoenixBugMap.GetSpecial(revlev);
            // Revisions whose special is not in the block list may be flashed with any file; no
            // file is opened for them.
            if (!BlockList.ContainsKey(special))
            {
                return true;
            }

            var filename = BlockList[special];
            // Every file named in BlockList must also have an entry in Hashes; a missing one
            // throws KeyNotFoundException here, outside the try block.
            var validHash = Hashes[filename];
            try
            {
                // Reads the whole file from its start, so the hash covers every byte on disk and
                // not only the payload that would be sent.
                using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                {
                    stream.Position = 0;
                    using (var sha = SHA256.Create())
                    {
                        var hash = sha.ComputeHash(stream);
                        var results = from c in hash select string.Format("{0:X2}", (int)c);
                        var actual = string.Join(string.Empty, results);
                        // Returns true when the file's hash differs from the stored one, so only
                        // the exact listed file is refused for this revision. The comparison is
                        // case-sensitive against an uppercase hex string, which is why the digest
                        // is formatted with "X2".
                        return actual != validHash;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(
                    "Failed to test flash compatibility, the following exception was thrown : {0}",
                    ex);
                // Any failure to read or hash the file (missing path, access denied) counts as
                // "cannot flash", so an unreadable file is never treated as allowed.
                return false;
            }
        }
        #endregion
    }
}

using System;

namespace PhoenixTools.Controls
{
    /// <summary>
    /// Simple helper class used to pass data including file path
    /// </summary>
    public class FileActionEventArgs : EventArgs
    {
        /// <summary>
        /// Set only by the constructor; the path is stored as given.
        /// </summary>
        public string FilePath { get; private set; }

        public FileActionEventArgs(string path)
        {
            FilePath = path;
        }
    }
}

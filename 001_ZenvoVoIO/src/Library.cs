using System;
using System.Reflection;

namespace ZenvoVo.IO
{
    /// <summary>
    /// A static class that provides library info
    /// </summary>
    public static class Library
    {
        /// <summary>
        /// Read from this assembly's file version attribute on every access, not cached.
        /// </summary>
        public static string Version => typeof(Library).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version;
        /// <summary>
        /// Shared mutable setting; it starts as a fresh copy of the default preset.
        /// </summary>
        public static LibraryOptions Options = LibraryOptions.Default;
    }
}

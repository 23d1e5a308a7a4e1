namespace ZenvoVo.Phoenix.Internal
{
    using System.Collections.Generic;

    /// <summary>
    /// ResourceLoader - Used to load resources embedded in this DLL.
    /// </summary>
    internal static class ResourceLoader
    {
        /// <summary>
        /// The phoenix bootloader loader
        /// </summary>
        public const string PhoenixBootloaderLoader = "ZenvoVo.Phoenix.Resources.PHX_Bootloader_Loader_105.firmware";

        /// <summary>
        /// The phoenix bootloader
        /// </summary>
        public const string PhoenixBootloader = "ZenvoVo.Phoenix.Resources.PHX_Bootloader_105.firmware";

        /// <summary>Gets the resource.</summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>The raw bytes of the resource file.</returns>
        public static byte[] GetResource(string resourceName)
        {
            var assembly = typeof(ResourceLoader).Assembly;
            using (var input = assembly.GetManifestResourceStream(resourceName))
            {
                if (input == null)
                {
                    // A missing resource gives an empty array instead of null or an exception.
                    return new byte[0];
                }

                var buffer = new byte[input.Length];
                // Assumes a single Read fills the whole buffer; the return value is not checked.
                input.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>Lists all embedded resources.</summary>
        /// <returns>The names of all resources embedded in this assembly.</returns>
        public static IEnumerable<string> ListAllEmbeddedResources()
        {
            return typeof(ResourceLoader).Assembly.GetManifestResourceNames();
        }
    }
}

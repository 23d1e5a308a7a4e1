using System.Collections.Generic;
using System.Reflection;

namespace ZenvoVo.Dongle.Internal
{
	/// <summary>
	/// Loads resources by name without touching the actual file system
	/// </summary>
	internal static class ResourceLoader
    {
	    /// <summary>
	    /// The update tool executable name
	    /// </summary>
	    public const string SvcCvt = "ZenvoVo.Dongle.svccvt.tool";
        /// <summary>
        /// Gets the untouched unpacked resource bytes.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <returns>A array of raw byte infomation</returns>
        public static byte[] GetResource(string resourceName)
        {
            Assembly assembly = typeof(ResourceLoader).Assembly;
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
				if (stream == null)
				{
					// A missing resource gives an empty array, which TryUpgrade treats as failure.
					return new byte[0];
				}

                byte[] buffer = new byte[stream.Length];
                // The buffer is sized from the stream length and filled with a single Read call.
                stream.Read(buffer, 0, buffer.Length);
                return buffer;
            }
        }

		/// <summary>
		/// Lists the embedded resources.
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<string> ListAllEmbeddedResources()
		{
			return typeof(ResourceLoader).Assembly.GetManifestResourceNames();
		}
    }
}

using System;
using System.Linq;
using System.Text;

namespace ZenvoVo.Dongle.Internal
{
    internal class Dongle
    {
        /// <summary>
        /// The native hardware handle
        /// </summary>
		private readonly NativeMethods _nativeMethods;

		/// <summary>
		/// Initializes a new instance of the <see cref="Dongle"/> class.
		/// </summary>
		public Dongle()
        {
	        _nativeMethods = new NativeMethods();
        }

        /// <summary>
        /// Gets the dongle identifier.
        /// </summary>
        /// <returns>The Dongle's printed serial ID.</returns>
        public string GetId()
        {
	        // Returns the value captured when NativeMethods was built. The hardware is not queried
	        // again.
	        return _nativeMethods.DongleId;
        }

		/// <summary>
		/// Gets the server key.
		/// <para>
		/// This method invokes a downlevelled hardware call, reading an ASCII string from a specific address
		/// in the device's private memory. There is no implied semantic value to this other than what the 
		/// server team generates via their Rockey software tools. I do not want to flatten the C++ wrapper. Too much effort.
		/// </para>
		/// </summary>
		/// <returns>Arbitrary string value between base64 encryption from the Rockey HASP USB server</returns>
        internal string GetServerKey()
        {
	        // These parameters must be set after construction, because the constructor cleared
	        // them on exit.
	        _nativeMethods.P1 = 460;
	        _nativeMethods.P2 = 40;

	        // Read the bytes
	        _nativeMethods.Execute(NativeMethods.MRyRead);
	        if (_nativeMethods.ReturnCode != 0)
	        {
		        // An empty key makes AuthorizedRequestHandler omit the key header.
		        return string.Empty;
	        }

	        // Convert byte array to an actual string
	        byte[] serverKeyBytes = _nativeMethods.Buffer;

	        StringBuilder sb = new StringBuilder();
	        foreach (byte x in serverKeyBytes)
	        {
		        // The key ends at the first NUL. If there is none, all 1024 buffer bytes are used.
		        if (x == '\0')
		        {
			        break;
		        }

		        // Each byte maps to the char with the same code (0–255).
		        sb.Append(Convert.ToChar(x));
	        }

	        return sb.ToString();
	    }
    }
}

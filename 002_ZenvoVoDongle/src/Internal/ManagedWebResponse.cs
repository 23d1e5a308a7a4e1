using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace ZenvoVo.Dongle.Internal
{
	/// <summary>
	/// Wraps a web response and reads its content
	/// </summary>
	internal class ManagedWebResponse : IDisposable
	{
		/// <summary>
		/// The wrapped response
		/// </summary>
		private readonly WebResponse _response;

		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedWebResponse"/> class.
		/// </summary>
		/// <param name="response">The response to wrap, may be null</param>
		public ManagedWebResponse(WebResponse response)
		{
			_response = response;
			// A ContentLength of -1 (unknown length) stays -1 here and selects the read-to-end
			// path below. A null response gives 0, meaning no content.
			Length = (int)(response != null ? response.ContentLength : 0L);
		}

		/// <summary>
		/// Gets the content length of the response, or -1 if the response gives none
		/// </summary>
		private int Length { get; }

		/// <summary>
		/// Closes the wrapped response
		/// </summary>
		public void Dispose()
		{
			_response?.Close();
		}

		/// <summary>
		/// Reads the response as a string
		/// </summary>
		/// <returns>The response text, or an empty string if none found</returns>
		public async Task<string> ReadStringAsync()
		{
			using (StreamReader reader = GetStreamReader())
			{
				if (reader == null)
				{
					return string.Empty;
				}

				return await reader.ReadToEndAsync();
			}
		}

		/// <summary>
		/// Reads the response as raw bytes
		/// </summary>
		/// <returns>The response bytes, or an empty byte array if none found</returns>
		public byte[] ReadBytes()
		{
			using (BinaryReader reader = GetBinaryReader())
			using (MemoryStream content = new MemoryStream())
			{
				// For a known length, ReadBytes returns at most Length bytes. It returns fewer if
				// the stream ends early.
				if (reader != null && Length < 0)
				{
					// No content length (e.g. a chunked response): read to the end of the stream
					reader.BaseStream.CopyTo(content);
					return content.ToArray();
				}

				return reader == null ? new byte[0] : reader.ReadBytes(Length);
			}
		}

		/// <summary>
		/// Gets a text reader over the response stream
		/// </summary>
		private StreamReader GetStreamReader()
		{
			Stream stream = _response?.GetResponseStream();
			// A zero length yields no reader, and the callers turn that into an empty result. A
			// length of -1 still gets a reader.
			if (stream == null || Length == 0)
			{
				return null;
			}

			return new StreamReader(stream);
		}

		/// <summary>
		/// Gets a binary reader over the response stream
		/// </summary>
		private BinaryReader GetBinaryReader()
		{
			Stream stream = _response?.GetResponseStream();
			if (stream == null || Length == 0)
			{
				return null;
			}

			return new BinaryReader(stream);
		}
	}
}

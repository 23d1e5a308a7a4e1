using ZenvoVo.Core.Logging;
using System;
using System.Net;
using System.Threading.Tasks;

namespace ZenvoVo.Dongle.Internal
{
	/// <summary>
	/// Executes authorized requests to an API
	/// </summary>
	public class AuthorizedRequestHandler
	{
		private static readonly ILog Log = LogProvider.For<AuthorizedRequestHandler>();

		private readonly string _apiKey;
		private readonly string _url;

		/// <summary>
		/// Initializes a new instance of the <see cref="AuthorizedRequestHandler"/> class.
		/// </summary>
		/// <param name="url">The URL to use</param>
		/// <param name="apiKey">The API key to authorized the request</param>
		public AuthorizedRequestHandler(string url, string apiKey)
		{
			_url = url;
			_apiKey = apiKey;
		}

		/// <summary>
		/// Reads the string response.
		/// </summary>
		/// <returns>The string-encoded result from the sucessful http request, or an empty string if not found</returns>
		public async Task<string> ReadStringResponse()
		{
			using (ManagedWebResponse managedStream = await GetResultStream())
			{
				return await managedStream.ReadStringAsync();
			}
		}

		/// <summary>
		/// Reads a binary array response
		/// </summary>
		/// <returns>The raw result bytes, or an empty byte array if none found</returns>
		public async Task<byte[]> ReadBinaryResponse()
		{
			using (ManagedWebResponse response = await GetResultStream())
			{
				return response.ReadBytes();
			}
		}

		/// <summary>
		/// Gets a HTTP response stream from the API service
		/// </summary>
		/// <returns>The result stream</returns>
		private async Task<ManagedWebResponse> GetResultStream()
		{
			// Every failure path leaves capturedResponse null. The wrapper then yields empty text
			// or bytes, so callers never receive null.
			ManagedWebResponse strm = default;
			HttpStatusCode responseCode = default;
			WebResponse capturedResponse = null;

			try
			{
				// Set up the HTTP request
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);

				// With an empty key, for example after a failed dongle read, the request goes out
				// with no key header.
				if (!string.IsNullOrEmpty(_apiKey))
				{
					request.Headers.Add("x-api-key", _apiKey);
				}

				// Await the request
				HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();

				// Only a 200 response is kept. Any other success code is treated like a failure.
				if (response.StatusCode == HttpStatusCode.OK)
				{
					capturedResponse = response;
				}
			}
			catch (WebException ex)
			{
				if (ex.Response != null)
				{
					// The status code is recorded only here. On the success path the debug line
					// logs the default value.
					responseCode = ((HttpWebResponse)ex.Response).StatusCode;
				}
			}
			catch (Exception ex)
			{
				Log.ErrorException("Failed to read response", ex);
			}
			finally
			{
				Log.Debug(string.Format("Authorized request response code: {0}", responseCode));
				// Built in finally so that exceptions other than these two still produce a
				// wrapper.
				strm = new ManagedWebResponse(capturedResponse);
			}

			return strm;
		}
	}
}

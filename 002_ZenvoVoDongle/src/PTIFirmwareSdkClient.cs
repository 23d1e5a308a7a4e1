using Newtonsoft.Json;
using ZenvoVo.Core.Logging;
using ZenvoVo.Core.Utilities;
using ZenvoVo.Dongle.Internal;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace ZenvoVo.Dongle
{
    /// <summary>
    /// Provides basic methods for obtaining info about firmware releases from the cloud
    /// </summary>
    public sealed class PTIFirmwareSdkClient
    {
        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogProvider.For<PTIFirmwareSdkClient>();
        
        /// <summary>
        /// The endpoint
        /// </summary>
        private const string Endpoint = "https://firmware-api.example/prod/v2/fwinfo/";
        
        /// <summary>
        /// My API key
        /// </summary>
        private readonly string _mApiKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="PTIFirmwareSdkClient" /> class.
        /// </summary>
        /// <param name="apiKey">The API key.</param>
        /// <exception cref="ArgumentNullException">apiKey</exception>
        public PTIFirmwareSdkClient(string apiKey)
        {
            // A null key throws, but an empty key is accepted. Requests then go out without the
            // key header.
            _mApiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));
        }

        /// <summary>
        /// Gets the firmware information.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns>The information about the firmware release</returns>
        public async Task<CloudFirmwareInfo> GetFirmwareInfo(string model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // We want the latest tagged release
            string url = Endpoint + model;

            // Fetch the JSON and parse
            AuthorizedRequestHandler handler = new AuthorizedRequestHandler(url, _mApiKey);
            string rawResponse = await handler.ReadStringResponse();
            try
            {
                 // An empty or failed response deserializes to null rather than throwing.
                 return JsonConvert.DeserializeObject<CloudFirmwareInfo>(rawResponse);
            }
            catch (Exception ex)
            {
                Log.Debug("Raw response: {0}", rawResponse);
                Log.ErrorException("Failed to deserialize data", ex);
                return null;
            }
        }

        /// <summary>
        /// Downloads the firmware.
        /// </summary>
        /// <param name="fwInfo">The fw information.</param>
        /// <returns>An awaitable &lt; byte[] &gt; from the http download</returns>
        public async Task<byte[]> DownloadFirmware(CloudFirmwareInfo fwInfo)
        {
            // Check for an empty package
            if (fwInfo == null || string.IsNullOrEmpty(fwInfo.Link)
                || string.IsNullOrEmpty(fwInfo.CRC32))
            {
                // Every failure returns an empty array, never null. Callers must check Length.
                return new byte[0];
            }

            // Validate the URL
            if (!IsValidURL(fwInfo.Link))
            {
                Log.ErrorFormat("Invalid URI: {0}", fwInfo.Link);
                return new byte[0];
            }

            // Validate the CRC32
            if (!uint.TryParse(fwInfo.CRC32, NumberStyles.AllowHexSpecifier, new NumberFormatInfo(), out uint expectedCsum))
            {
                Log.ErrorFormat("Invalid CRC32 field: {0}", fwInfo.CRC32);
                return new byte[0];
            }

            // Read bytes
            AuthorizedRequestHandler handler = new AuthorizedRequestHandler(fwInfo.Link, _mApiKey);

            // Download the file
            byte[] data = await handler.ReadBinaryResponse();
            // An empty result covers both network failures and non-OK responses from the handler.
            if (data.Length == 0)
            {
                Log.ErrorFormat("Failed to download file");
                return new byte[0];
            }

            // Compute the checksum
            uint computedCsum = Crc32.ComputeChecksum(data);
            Log.InfoFormat("Download file with checksum: 0x{0:X8}", computedCsum);

            // Prevent hash mismatch
            if (computedCsum != expectedCsum)
            {
                Log.ErrorFormat("Bad checksum. got 0x{0:X8}, expected 0x{1:X8}", computedCsum, expectedCsum);
                // Data that fails the check is thrown away, and only an empty array is returned.
                return new byte[0];
            }

            // We have a file, send it back to the caller
            return data;
        }

        /// <summary>
        /// Determines whether [is valid URL] [the specified URL].
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns><c>true</c> if [is valid URL] [the specified URL]; otherwise, <c>false</c>.</returns>
        private static bool IsValidURL(string url)
        {
            // Only absolute http or https links pass. Relative paths and other schemes are
            // rejected before any request is made.
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}

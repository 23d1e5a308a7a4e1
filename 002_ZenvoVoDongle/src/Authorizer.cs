/*
 * Decides which tool access level the installer gets by sending the attached dongle's hardware ID
 * and its stored server key to the service endpoint and mapping the reply to ToolsModes flags.
 * GetAccessLevel and ActiveServiceCenter share the same path: read the ID from the shared
 * DongleHandle, read the key, fill the endpoint with the ID, fetch the JSON and deserialize it as
 * a DongleResult. Only GetAccessLevel writes the two static cache fields, and GetCachedOrDefault
 * reads them without any hardware or network access.
 */
using ZenvoVo.Core.Logging;
using ZenvoVo.Dongle.Internal;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenvoVo.Dongle
{
    /// <summary>
    /// Queries the service center API
    /// </summary>
    public static class Authorizer
    {
        /// <summary>
        /// The access level
        /// </summary>
        private static ToolsModes _mCachedMode = ToolsModes.CustomerMode;
        
        /// <summary>
        /// The endpoint
        /// </summary>
        private const string Endpoint = "https://firmware-api.example/prod/v1/dongle/{0}";

        /// <summary>
        /// The dongle handle
        /// </summary>
        private static readonly Internal.Dongle DongleHandle = new Internal.Dongle();

        /// <summary>
        /// The log
        /// </summary>
        private static readonly ILog Log = LogProvider.For<PTIFirmwareSdkClient>();

        /// <summary>
        /// Set only after an active dongle's reply has been parsed, so GetCachedOrDefault returns
        /// CustomerMode until then.
        /// </summary>
        private static bool _mHasCached;

        /// <summary>
        /// Gets the access level.
        /// </summary>
        /// <param name="useCached">Use the cached value instead of querying the service. Useful for GUI polling</param>
        /// <returns>The access level for the installer</returns>
        public static async Task<ToolsModes> GetAccessLevel(bool useCached = false)
        {
            // The cache is used only when the caller asks for it and a successful lookup has
            // already happened; otherwise the lookup always goes to the dongle and the service.
            if (useCached && _mHasCached)
            {
                return _mCachedMode;
            }

            // Ensure we have a connected dongle. If not, we default to basic plebeB access
            string hardwareId = DongleHandle.GetId();
            // An empty ID or "0" is treated as no dongle, and the cached fields are left
            // untouched.
            if (string.IsNullOrEmpty(hardwareId) || hardwareId.Equals("0"))
            {
                return ToolsModes.CustomerMode;
            }

            Log.Info("Found dongle Id " + hardwareId);
            // An empty key is still sent, and the request then goes out without the API key
            // header.
            string serverKey = DongleHandle.GetServerKey();
            string url = string.Format(Endpoint, hardwareId);
            AuthorizedRequestHandler handler = new AuthorizedRequestHandler(url, serverKey);
            
            string rawResponse = await handler.ReadStringResponse();

            try
            {
                DongleResult result = JsonConvert.DeserializeObject<DongleResult>(rawResponse);
                // A null or unparseable reply returns whatever _mCachedMode already holds, which
                // starts as CustomerMode.
                if (result == null)
                {
                    Log.Warn("Invalid authorization response");
                }
                else if (result.IsActive == false)
                {
                    Log.Warn("Dongle is not active");
                    // An inactive dongle resets the returned mode but leaves _mHasCached as it
                    // was.
                    _mCachedMode = ToolsModes.CustomerMode;
                }
                else
                {
                    _mHasCached = true;
                    // Access "factory", for example, gives ServiceCenterMode | FactoryMode, the
                    // value 3.
                    _mCachedMode = ToolsMode.FromString(result.Access);
                    Log.Info(hardwareId + " has access level " + _mCachedMode.ToString());
                }
            }
            catch (Exception ex)
            {
                // On serialization error, just default to plebeB mode 
                Log.Debug("Raw response: {0}", rawResponse);
                Log.ErrorException("Failed to deserialize data", ex);
            }

            return _mCachedMode;
        }

        public static async Task<bool> ActiveServiceCenter()
        {
            string hardwareId = DongleHandle.GetId();
            if (string.IsNullOrEmpty(hardwareId) || hardwareId.Equals("0"))
            {
                return false;
            }

            Log.Info("Found dongle Id " + hardwareId);
            string serverKey = DongleHandle.GetServerKey();
            string url = string.Format(Endpoint, hardwareId);
            AuthorizedRequestHandler handler = new AuthorizedRequestHandler(url, serverKey);
            
            string rawResponse = await handler.ReadStringResponse();

            try
            {
                DongleResult result = JsonConvert.DeserializeObject<DongleResult>(rawResponse);
                if (result == null)
                {
                    Log.Warn("Invalid authorization response");
                }
                else
                {
                    // Uses the same request as GetAccessLevel but reports only IsActive and never
                    // touches the cache.
                    return result.IsActive;
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Raw response: {0}", rawResponse);
                Log.ErrorException("Failed to deserialize data", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the cached or default.
        /// </summary>
        /// <returns>The cached or default access level</returns>
        public static ToolsModes GetCachedOrDefault()
        {
            if (!_mHasCached)
            {
                return ToolsModes.CustomerMode;
            }

            return _mCachedMode;
        }

        public static bool AnyDonglesAttached()
        {
	        string hardwareId = DongleHandle.GetId();
	        // Only emptiness is checked here, so an ID of "0" counts as attached even though the
	        // access checks reject it.
	        return !string.IsNullOrEmpty(hardwareId);
        }

        public static string DongleId()
        {
	        string hardwareId = DongleHandle.GetId();
	        if (string.IsNullOrEmpty(hardwareId))
	        {
		        // An empty ID becomes null, so callers see no dongle as null rather than as an
		        // empty string.
		        return null;
	        }

	        return hardwareId;
        }
    }
}

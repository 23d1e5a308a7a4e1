using Newtonsoft.Json;

namespace ZenvoVo.Dongle
{
    /// <summary>
    /// Describes a firmware file in the cloud
    /// </summary>
    public class CloudFirmwareInfo
    {
        /// <summary>
        /// Gets or sets the expected CRC
        /// </summary>
        /// <value>The expected CRC</value>
        [JsonProperty("CRC32")]
        public string CRC32 { get; set; }
        
        /// <summary>
        /// Gets or sets the ID of the file handle.
        /// </summary>
        /// <value>The identifier.</value>
        [JsonProperty("FileID")]
        public string FileId { get; set; }

        /// <summary>
        /// Gets or sets the download location.
        /// </summary>
        /// <value>The download URI.</value>
        [JsonProperty("Link")]
        public string Link { get; set; }

        /// <summary>
        /// Gets or sets the release notes.
        /// </summary>
        /// <value>The release notes.</value>
        [JsonProperty("Notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the revision string.
        /// </summary>
        /// <value>The revision string.</value>
        [JsonProperty("Revision")]
        public string Revision { get; set; }
    }
}

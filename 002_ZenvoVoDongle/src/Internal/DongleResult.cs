using System.ComponentModel;
using Newtonsoft.Json;

namespace ZenvoVo.Dongle.Internal
{
	/// <summary>
	/// Describes a query result from the service center
	/// </summary>
	internal class DongleResult
	{
		/// <summary>
		/// Gets or sets the level of software access
		/// </summary>
		/// <value>The level of access.</value>
		[JsonProperty("Access")]
		public string Access { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is active.
		/// </summary>
		/// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
		[DefaultValue(false)]
		[JsonProperty("IsActive", DefaultValueHandling = DefaultValueHandling.Populate)]
		public bool IsActive { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [allow advanced tools].
		/// </summary>
		/// <value><c>true</c> if [allow advanced tools]; otherwise, <c>false</c>.</value>
		[DefaultValue(false)]
		[JsonProperty("AllowAdvancedTools", DefaultValueHandling = DefaultValueHandling.Populate)]
		public bool AllowAdvancedTools { get; set; }
	}
}

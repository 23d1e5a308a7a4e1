using System;
using System.Runtime.Serialization;

namespace ZenvoVo.Dongle
{
	/// <summary>
	/// The internal rights for executing devices tools
	/// </summary>
	[Flags]
	public enum ToolsModes
	{
		/// <summary>
		/// Lower-level privileges, usually given to distributors and customers
		/// </summary>
		[EnumMember(Value = "Customer Mode")]
		CustomerMode = 0,

		/// <summary>
		/// Full access, service center mode only
		/// </summary>
		[EnumMember(Value = "Service Center Mode")] 
		ServiceCenterMode = 1 << 0,

		/// <summary>
		/// Super advanced access to the factory-only tools
		/// </summary>
		[EnumMember(Value = "Factory Mode")]
		FactoryMode = 1 << 1,
		
		/// <summary>
		/// Strictly for mechatronics developers only
		/// </summary>
		[EnumMember(Value = "Developer Mode")]
		DeveloperMode = 1 << 2
	}
}

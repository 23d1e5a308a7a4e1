using System;

namespace ZenvoVo.Dongle
{
	/// <summary>
	/// Provides utility methods for<see cref="ToolsModes"/>
	/// </summary>
	public static class ToolsMode
	{
		/// <summary>
		/// Parses a string representation as a <see cref="ToolsModes"/> instance
		/// </summary>
		public static ToolsModes FromString(string str)
		{
			ToolsModes mode = ToolsModes.CustomerMode;

			// Null, empty or unrecognised strings all map to CustomerMode (0); matching ignores
			// case.
			if (string.IsNullOrEmpty(str))
			{
				return mode;
			}

			//base level is always applied
			if (str.Equals("service", StringComparison.OrdinalIgnoreCase))
			{
				mode |= ToolsModes.ServiceCenterMode;
			}
			else if (str.Equals("factory", StringComparison.InvariantCultureIgnoreCase))
			{
				// Each level includes every level below it, so "factory" yields 1 | 2 = 3 and
				// "developer" yields 1 | 2 | 4 = 7.
				mode |= ToolsModes.ServiceCenterMode | ToolsModes.FactoryMode;
			}
			else if (str.Equals("developer", StringComparison.OrdinalIgnoreCase))
			{
				mode |= ToolsModes.ServiceCenterMode | ToolsModes.FactoryMode | ToolsModes.DeveloperMode;
			}

			return mode;
		}
	}
}

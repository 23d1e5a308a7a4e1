using System.Collections.Generic;

namespace ZenvoVo.IO.UART
{
    /// <summary>
    /// Provides basic OS and platform level port filtering.
    /// </summary>
    public static class PortFilter
    {
        /// <summary>
        /// Filters serial port names from
        /// </summary>
        public static IEnumerable<string> FilterPortList(IEnumerable<string> ports, PortFilters filter)
        {
            // Applied by SerialLibrary.GetAvailablePorts to the names the OS reports.
            return ports;
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data;
using ZenvoVo.IO;

namespace PhoenixTools
{
    /// <summary>
    /// Converts a connection state value and a ConnectionState parameter to a boolean value.
    /// </summary>
    /// <values>
    /// Converters check that the connection state value equals the connection state
    /// value sent as a parameter and returns true if so.
    /// </values>
    public class StateBooleanConvertor : IValueConverter
    {
        /// <summary>
        /// Converts a value to a boolean value.
        /// </summary>
        /// <param name="value">Connection State value</param>
        /// <param name="targetType">Boolean type</param>
        /// <param name="parameter">State to compare</param>
        /// <param name="culture">Culture Info</param>
        /// <exception cref="ArgumentNullException">
        /// Throws ArgumentNullException if value or parameter are null;
        /// </exception>
        /// <returns>True if values match, otherwise false.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Both sides are parsed by name from ToString, so the parameter can be a plain XAML
            // string. For example, value Connected with parameter "Connected" gives true. A name
            // outside ConnectionStates makes Enum.Parse throw.
            var state = (ConnectionStates)Enum.Parse(typeof(ConnectionStates), value.ToString());
            var parameterState = (ConnectionStates)Enum.Parse(typeof(ConnectionStates), parameter.ToString());

            return state == parameterState;
        }

        /// <summary>
        /// Converts back (not supported)
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way use is supported; no state is produced from a boolean.
            return null;
        }
    }
}

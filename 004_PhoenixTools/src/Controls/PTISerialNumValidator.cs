using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace PhoenixTools.Controls;

/// <summary>
/// Checks a device serial number: nine digits, the last two digits of the year, a two digit week
/// number (01 to 53) and a five digit unit number, e.g. 230700123.
/// </summary>
public class PTISerialNumValidator : ValidationRule
{
    /// <inheritdoc/>
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
        var text = value as string ?? string.Empty;
        if (text.Length != 9 || !text.All(c => c >= '0' && c <= '9'))
        {
            return new ValidationResult(false, "A serial number has 9 digits.");
        }

        var week = int.Parse(text.Substring(2, 2), CultureInfo.InvariantCulture);
        return week is >= 1 and <= 53
            ? ValidationResult.ValidResult
            : new ValidationResult(false, "The week number must be 01 to 53.");
    }
}

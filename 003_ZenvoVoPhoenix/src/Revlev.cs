using System;
using System.Text;
using ZenvoVo.Core;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// A firmware revision: major.minor, the three-letter model text and the firmware text of the
    /// revision reply. Revisions compare (and are equal) by major and minor; 0.00 is
    /// <see cref="Invalid"/>, the value of a failed query.
    /// </summary>
    public class Revlev : IParseable, IComparable<Revlev>
    {
        /// <summary>Creates the invalid revision 0.00.</summary>
        public Revlev() : this(0, 0)
        {
        }

        /// <summary>Creates a revision without model or firmware text.</summary>
        public Revlev(int major, int minor) : this(major, minor, string.Empty, string.Empty)
        {
        }

        /// <summary>Creates a revision as the printer reports it.</summary>
        public Revlev(int major, int minor, string model, string firmware)
        {
            Major = major;
            Minor = minor;
            Model = model ?? string.Empty;
            Firmware = firmware ?? string.Empty;
        }

        /// <summary>Gets the revision 0.00 that stands for "no revision".</summary>
        public static Revlev Invalid => new Revlev();

        /// <summary>Gets whether this is <see cref="Invalid"/>.</summary>
        public bool IsInvalid => this == Invalid;

        /// <summary>Gets the major number.</summary>
        public int Major { get; }

        /// <summary>Gets the minor number (two digits on the wire).</summary>
        public int Minor { get; }

        /// <summary>Gets the model text.</summary>
        public string Model { get; }

        /// <summary>Gets the firmware text, which names the variant (see <see cref="Specials"/>).</summary>
        public string Firmware { get; }

        /// <summary>
        /// The 32-byte revision reply: major digit, '.', two minor digits, three model characters,
        /// 25 firmware characters (space padded).
        /// </summary>
        public byte[] Serialize() =>
            Encoding.ASCII.GetBytes($"{Major % 10}.{Minor % 100:D2}{Model.PadRight(3).Substring(0, 3)}{Firmware.PadRight(25).Substring(0, 25)}");

        /// <summary>E.g. "1.17 PHX SEN2 Sentry"; empty for <see cref="Invalid"/>.</summary>
        public override string ToString() =>
            IsInvalid ? string.Empty : $"{Major}.{Minor:D2} {Model} {Firmware}".Trim();

        /// <inheritdoc/>
        public int CompareTo(Revlev other) =>
            other is null ? 1 : Major != other.Major ? Major.CompareTo(other.Major) : Minor.CompareTo(other.Minor);

        /// <inheritdoc/>
        public override bool Equals(object obj) => obj is Revlev other && CompareTo(other) == 0;

        /// <inheritdoc/>
        public override int GetHashCode() => Major * 100 + Minor;

        public static bool operator ==(Revlev a, Revlev b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Revlev a, Revlev b) => !(a == b);

        public static bool operator <(Revlev a, Revlev b) => Compare(a, b) < 0;

        public static bool operator >(Revlev a, Revlev b) => Compare(a, b) > 0;

        public static bool operator <=(Revlev a, Revlev b) => Compare(a, b) <= 0;

        public static bool operator >=(Revlev a, Revlev b) => Compare(a, b) >= 0;

        private static int Compare(Revlev a, Revlev b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
    }
}

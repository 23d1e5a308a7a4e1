using System.Runtime.Serialization;

namespace ZenvoVo.Phoenix
{
    /// <summary>
    /// Firmware variants, recognised by their name (or <see cref="EnumMemberAttribute"/> value) in
    /// the revision text. The order is significant: <see cref="PhoenixBugMap.GetSpecial"/> takes the
    /// first match in this order, except that <see cref="SEN2"/> gives way to a later match (the
    /// Sentry 3 and 4 firmware, U33 and U34, follow it). <see cref="Base"/> (0) is the variant of a
    /// revision that names none.
    /// </summary>
    public enum Specials
    {
        /// <summary>
        /// Standard firmware.
        /// </summary>
        Base = 0,

        /// <summary>
        /// Universal firmware (U11).
        /// </summary>
        [EnumMember(Value = "U11")]
        Universal,

        /// <summary>
        /// S08 firmware.
        /// </summary>
        S08,

        /// <summary>
        /// S11 firmware.
        /// </summary>
        S11,

        /// <summary>
        /// S16 firmware.
        /// </summary>
        S16,

        /// <summary>
        /// S23 firmware.
        /// </summary>
        S23,

        /// <summary>
        /// S25 firmware.
        /// </summary>
        S25,

        /// <summary>
        /// U23 firmware.
        /// </summary>
        U23,

        /// <summary>
        /// U31 firmware (incremental payout).
        /// </summary>
        U31,

        /// <summary>
        /// PIN printer firmware.
        /// </summary>
        PIN,

        /// <summary>
        /// Sentry 2 firmware.
        /// </summary>
        SEN2,

        /// <summary>
        /// Sentry 3 firmware.
        /// </summary>
        U33,

        /// <summary>
        /// Sentry 4 firmware.
        /// </summary>
        U34
    }
}

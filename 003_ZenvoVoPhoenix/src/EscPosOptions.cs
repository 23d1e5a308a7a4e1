/*
 * Holds the three ESC/POS switches (auto-cut, ignore line feeds, ignore carriage returns) as a
 * value type with field-wise equality, and makes JSON reading fill in true for any switch the
 * input leaves out.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ZenvoVo.Phoenix
{
    public struct EscPosOptions
    {
        public EscPosOptions(bool autocutEnabled, bool ignoreLineFeeds, bool ignoreCarriageReturn)
        {
            IsAutocutEnabled = autocutEnabled;
            IgnoreLineFeeds = ignoreLineFeeds;
            IgnoreCarriageReturn = ignoreCarriageReturn;
        }

        /// <summary>
        /// With Populate, a property missing from the JSON is set to the DefaultValue of true,
        /// whereas default(EscPosOptions) in code has all three false.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsAutocutEnabled { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IgnoreLineFeeds { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IgnoreCarriageReturn { get; set; }

        public override int GetHashCode()
        {
            // Each flag contributes 1231 or 1237 and the three are XORed. For example, all true
            // gives 1231 ^ 1231 ^ 1231 = 1231. Equal options always give equal hashes, but
            // different options can collide.
            return ((IsAutocutEnabled ? 1231 : 1237) ^ (IgnoreLineFeeds ? 1231 : 1237)) ^ (IgnoreCarriageReturn ? 1231 : 1237);
        }

        public override bool Equals(object obj)
        {
            if (obj is EscPosOptions)
            {
                EscPosOptions other = (EscPosOptions)obj;
                return Equals(other);
            }

            return false;
        }

        /// <summary>
        /// Equal only when all three flags match; the == and != operators below delegate here.
        /// </summary>
        public bool Equals(EscPosOptions other)
        {
            if (IsAutocutEnabled != other.IsAutocutEnabled)
            {
                return false;
            }

            if (IgnoreLineFeeds != other.IgnoreLineFeeds)
            {
                return false;
            }

            return IgnoreCarriageReturn == other.IgnoreCarriageReturn;
        }

        public static bool operator ==(EscPosOptions obj1, EscPosOptions obj2)
        {
            return obj1.Equals(obj2);
        }

        public static bool operator !=(EscPosOptions obj1, EscPosOptions obj2)
        {
            return !obj1.Equals(obj2);
        }
    }
}

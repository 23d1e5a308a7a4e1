using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace ZenvoVo.Core;

/// <summary>
/// Enum helpers: display names and flag arithmetic.
/// </summary>
public static partial class Extensions
{
    /// <summary>
    /// Gets the member's <see cref="EnumMemberAttribute"/> value, or else its name (or the number,
    /// or the flag list, for a value that is no single member).
    /// </summary>
    public static string GetEnumName(this Enum value)
    {
        string name = value.ToString();
        return value.GetType().GetField(name)?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? name;
    }

    /// <summary>Gets the non-zero members whose bits are all set in <paramref name="value"/>.</summary>
    public static IEnumerable<T> GetFlags<T>(this T value) where T : struct, Enum =>
        Enum.GetValues(typeof(T)).Cast<T>().Distinct().Where(x => Bits(x) != 0 && (Bits(value) & Bits(x)) == Bits(x));

    /// <summary>Returns <paramref name="value"/> with the bits of <paramref name="flag"/> set.</summary>
    public static T Add<T>(this T value, T flag) where T : struct, Enum =>
        (T)Enum.ToObject(typeof(T), Bits(value) | Bits(flag));

    /// <summary>Returns <paramref name="value"/> with the bits of <paramref name="flag"/> cleared.</summary>
    public static T Remove<T>(this T value, T flag) where T : struct, Enum =>
        (T)Enum.ToObject(typeof(T), Bits(value) & ~Bits(flag));

    /// <summary>Gets whether all bits of <paramref name="flag"/> are set in <paramref name="value"/>.</summary>
    public static bool Has<T>(this T value, T flag) where T : struct, Enum => (Bits(value) & Bits(flag)) == Bits(flag);

    private static long Bits<T>(T value) where T : struct, Enum => Convert.ToInt64(value);
}

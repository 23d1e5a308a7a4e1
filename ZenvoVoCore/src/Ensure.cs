using System;

namespace ZenvoVo.Core;

/// <summary>
/// Argument guards.
/// </summary>
public static class Ensure
{
    /// <summary>
    /// Throws <see cref="ArgumentNullException"/> naming <paramref name="name"/> when
    /// <paramref name="value"/> is null.
    /// </summary>
    public static void IsNotNull(string name, object value)
    {
        if (value == null)
        {
            throw new ArgumentNullException(name);
        }
    }
}

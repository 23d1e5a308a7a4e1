using System;
using System.Collections.Generic;
using System.IO;

namespace ZenvoVo.Core;

/// <summary>
/// Byte array helpers: slicing, joining, splitting and big-endian numbers.
/// </summary>
public static partial class Extensions
{
    /// <summary>
    /// Copies <paramref name="length"/> bytes from <paramref name="start"/>; a length of 0 takes
    /// the rest of the array. A range past the end gives only the bytes that exist.
    /// </summary>
    public static byte[] Slice(this byte[] data, int start, int length)
    {
        int available = Math.Max(0, data.Length - start);
        int count = length == 0 ? available : Math.Min(length, available);
        var result = new byte[count];
        Array.Copy(data, Math.Min(start, data.Length), result, 0, count);
        return result;
    }

    /// <summary>Returns a new array with the bytes of <paramref name="first"/>, then those of <paramref name="second"/>.</summary>
    public static byte[] Concat(this byte[] first, byte[] second)
    {
        var result = new byte[first.Length + second.Length];
        Buffer.BlockCopy(first, 0, result, 0, first.Length);
        Buffer.BlockCopy(second, 0, result, first.Length, second.Length);
        return result;
    }

    /// <summary>Splits the array into parts of <paramref name="size"/> items; the last part may be shorter.</summary>
    public static IEnumerable<T[]> Split<T>(this T[] array, int size)
    {
        for (int i = 0; i < array.Length; i += size)
        {
            var part = new T[Math.Min(size, array.Length - i)];
            Array.Copy(array, i, part, 0, part.Length);
            yield return part;
        }
    }

    /// <summary>Reads the bytes as one unsigned big-endian number (up to four bytes).</summary>
    public static uint BigEndianToUint(this byte[] data)
    {
        uint value = 0;
        foreach (byte b in data)
        {
            value = (value << 8) | b;
        }

        return value;
    }

    /// <summary>Reads the bytes as one big-endian number (up to four bytes).</summary>
    public static int BigEndianToInt(this byte[] data) => (int)data.BigEndianToUint();

    /// <summary>Reads the bytes as one big-endian number (up to two bytes).</summary>
    public static ushort BigEndianToUshort(this byte[] data) => (ushort)data.BigEndianToUint();

    /// <summary>Writes the value as four big-endian bytes.</summary>
    public static byte[] ToBytesBe(this int value) =>
        new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

    /// <summary>Writes the value as two big-endian bytes.</summary>
    public static byte[] ToBytesBe(this ushort value) => new[] { (byte)(value >> 8), (byte)value };

    /// <summary>Gets bits 8 to 15 of the value.</summary>
    public static byte WordHighByte(this int value) => (byte)(value >> 8);

    /// <summary>Gets bits 0 to 7 of the value.</summary>
    public static byte WordLowByte(this int value) => (byte)value;

    /// <summary>Reads a big-endian 16-bit number.</summary>
    public static ushort ReadUInt16Big(this BinaryReader reader) => reader.ReadBytes(2).BigEndianToUshort();

    /// <summary>
    /// Centres the text in exactly <paramref name="width"/> characters: padded with spaces (the
    /// odd one on the right), or cut to the width when longer.
    /// </summary>
    public static string Center(this string text, int width)
    {
        text = text ?? string.Empty;
        if (text.Length >= width)
        {
            return text.Substring(0, width);
        }

        return text.PadLeft(text.Length + (width - text.Length) / 2).PadRight(width);
    }
}

using System.IO;

namespace ZenvoVo.Core;

/// <summary>
/// The contents of a binary file (firmware image, PIN file, logo) held in memory.
/// </summary>
public class BinaryFile
{
    private readonly byte[] _data;

    private BinaryFile(byte[] data)
    {
        _data = data ?? new byte[0];
    }

    /// <summary>Gets the size in bytes.</summary>
    public int Length => _data.Length;

    /// <summary>Reads the whole file at <paramref name="path"/>.</summary>
    public static BinaryFile From(string path) => new BinaryFile(File.ReadAllBytes(path));

    /// <summary>Wraps a copy of <paramref name="data"/>.</summary>
    public static BinaryFile From(byte[] data) => new BinaryFile((byte[])data?.Clone());

    /// <summary>Gets a copy of the bytes.</summary>
    public byte[] GetData() => (byte[])_data.Clone();
}

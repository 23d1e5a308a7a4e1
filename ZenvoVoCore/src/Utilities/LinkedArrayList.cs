using System.Collections.Generic;

namespace ZenvoVo.Core.Utilities;

/// <summary>
/// An ordered list of byte arrays (e.g. firmware packets) walked with a cursor:
/// <see cref="Reset"/> moves to the first entry, <see cref="Value"/> is the current entry and
/// <see cref="Next"/> advances; both give null past the end.
/// </summary>
public class LinkedArrayList : List<byte[]>
{
    private int _index;

    /// <summary>Gets the entry at the cursor, or null past the end.</summary>
    public byte[] Value => _index < Count ? this[_index] : null;

    /// <summary>Advances the cursor and gets the new entry, or null past the end.</summary>
    public byte[] Next
    {
        get
        {
            if (_index < Count)
            {
                _index++;
            }
            return Value;
        }
    }

    /// <summary>Moves the cursor to the first entry.</summary>
    public void Reset()
    {
        _index = 0;
    }
}

/*
 * Wraps an NGuid as a content identifier. Comparisons defer to the wrapped value, and parsing
 * reports failure by returning false with a default id. Whole arrays convert to and from NGuid by
 * a raw byte copy rather than element by element.
 */
using Bounce.Unmanaged;
using System;
using System.Runtime.InteropServices;
using Unity.Collections.LowLevel.Unsafe;

/// <summary>
/// Represents a unique identifier for any Content, such as an asset or blade.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = BYTE_SIZE)]
public readonly partial struct ContentGuid : IEquatable<ContentGuid>, IComparable<ContentGuid>
{
    /// <summary>
    /// Fixes the struct's size in the StructLayout attribute and sets the byte count for the array
    /// copies.
    /// </summary>
    public const int BYTE_SIZE = 16;

    public readonly NGuid Value;

    public ContentGuid(string guidStr)
        : this(new NGuid(guidStr))
    {
    }

    public ContentGuid(NGuid value) => Value = value;

    public static bool operator ==(ContentGuid left, ContentGuid right)
    {
        return left.Value == right.Value;
    }

    public static bool operator !=(ContentGuid left, ContentGuid right)
    {
        return left.Value != right.Value;
    }

    public override bool Equals(object obj)
    {
        // Any object that is not a ContentGuid, including null, compares unequal.
        return obj is ContentGuid guid && Equals(guid);
    }

    public static bool TryParse(string idStr, out ContentGuid contentId)
    {
        if (NGuid.TryParse(idStr, out var guid))
        {
            contentId = new ContentGuid(guid);
            return true;
        }

        contentId = default;
        return false;
    }

    public static bool TryParse(ReadOnlySpan<char> idStr, out ContentGuid contentId)
    {
        if (NGuid.TryParse(idStr, out var guid))
        {
            contentId = new ContentGuid(guid);
            return true;
        }

        contentId = default;
        return false;
    }

    /// <summary>
    /// Null counts as a successful parse to the default id, while a non-null string that fails to
    /// parse still returns false.
    /// </summary>
    public static bool TryParseAcceptingNull(string str, out ContentGuid guid)
    {
        if (str is null)
        {
            guid = default;
            return true;
        }

        return TryParse(str, out guid);
    }

    public static unsafe NGuid[] ToNGuids(ContentGuid[] ids)
    {
        int count = ids.Length;
        NGuid[] guids = new NGuid[count];
        fixed (NGuid* dst = guids)
        {
            fixed (ContentGuid* src = ids)
            {
                // Copies count times BYTE_SIZE bytes, so 3 ids give 48 bytes; elements line up one
                // to one only when each NGuid occupies BYTE_SIZE bytes. An empty array copies zero
                // bytes.
                UnsafeUtility.MemCpy(dst, src, count * BYTE_SIZE);
            }
        }
        return guids;
    }

    public static unsafe ContentGuid[] FromNGuids(NGuid[] ids)
    {
        int count = ids.Length;
        ContentGuid[] guids = new ContentGuid[count];
        fixed (ContentGuid* dst = guids)
        {
            fixed (NGuid* src = ids)
            {
                // The same byte copy as ToNGuids, in the opposite direction.
                UnsafeUtility.MemCpy(dst, src, count * BYTE_SIZE);
            }
        }
        return guids;
    }
}

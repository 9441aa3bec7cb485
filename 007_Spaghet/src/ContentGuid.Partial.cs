using System;

public readonly partial struct ContentGuid
{
    /// <summary>
    /// Length of an id in a content address fragment (32 characters).
    /// </summary>
    public const int guidHexStrLen = 32;

    public bool Equals(ContentGuid other) => Value.Data.Equals(other.Value.Data);

    public override int GetHashCode() => Value.Data.GetHashCode();

    /// <summary>
    /// The id's text, as the string constructor reads it (e.g. the keys of 009's remote id cache).
    /// </summary>
    public override string ToString() => Value.ToString();

    /// <summary>
    /// Orders by the id's four words, first word first.
    /// </summary>
    public int CompareTo(ContentGuid other)
    {
        var a = Value.Data;
        var b = other.Value.Data;
        if (a.x != b.x) return a.x < b.x ? -1 : 1;
        if (a.y != b.y) return a.y < b.y ? -1 : 1;
        if (a.z != b.z) return a.z < b.z ? -1 : 1;
        if (a.w != b.w) return a.w < b.w ? -1 : 1;
        return 0;
    }
}

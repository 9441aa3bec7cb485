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
    /// Orders by the id's four words, first word first.
    /// </summary>
    public int CompareTo(ContentGuid other)
    {
        var a = Value.Data;
        var b = other.Value.Data;
        for (int i = 0; i < 4; i++)
        {
            if (a[i] != b[i])
                return a[i] < b[i] ? -1 : 1;
        }
        return 0;
    }
}

using System;
using Bounce.Unmanaged;

/// <summary>
/// The id of a marker (a bookmark or link on the board), wrapping an NGuid like the other id types
/// so that it cannot be passed in place of them.
/// </summary>
public struct MarkerGuid : IEquatable<MarkerGuid>
{
    public readonly NGuid Value;

    public MarkerGuid(NGuid value)
    {
        Value = value;
    }

    public MarkerGuid(Guid guid) : this(new NGuid(guid))
    {
    }

    public static bool operator ==(MarkerGuid left, MarkerGuid right) { return left.Value == right.Value; }

    public static bool operator !=(MarkerGuid left, MarkerGuid right) { return left.Value != right.Value; }

    public bool Equals(MarkerGuid other) => Value == other.Value;

    public override bool Equals(object obj)
    {
        return obj is MarkerGuid && Equals((MarkerGuid)obj);
    }

    public override int GetHashCode() => Value.GetHashCode();
}

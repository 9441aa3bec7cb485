using System;
using Bounce.Unmanaged;

/// <summary>
/// The id of a marker (bookmark), wrapping an NGuid like the other id types (BoardGuid,
/// CampaignGuid...), so that ids of different kinds cannot be passed in place of each other.
/// </summary>
public readonly struct MarkerGuid : IEquatable<MarkerGuid>
{
    public readonly NGuid Value;

    public MarkerGuid(NGuid value)
    {
        Value = value;
    }

    public MarkerGuid(Guid value) : this(new NGuid(value))
    {
    }

    public static bool operator ==(MarkerGuid left, MarkerGuid right) { return left.Value == right.Value; }

    public static bool operator !=(MarkerGuid left, MarkerGuid right) { return left.Value != right.Value; }

    public bool Equals(MarkerGuid other) => Value == other.Value;

    public override bool Equals(object obj) => obj is MarkerGuid other && Equals(other);

    public override int GetHashCode() => Value.GetHashCode();
}

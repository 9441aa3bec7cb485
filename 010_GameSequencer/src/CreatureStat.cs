/*
 * Holds a creature's current and maximum value as an immutable pair, written and read as two
 * floats, Value then Max. Equality is exact on both fields, and implicit conversions copy both
 * fields to and from Api4CreatureStat.
 */
using System.IO;
using GarteTro;
using Bounce.Unmanaged;

public readonly struct CreatureStat : System.IEquatable<CreatureStat>
{
    public readonly float Value;
    public readonly float Max;

    public CreatureStat(float val, float max)
    {
        Value = val;
        Max = max;
    }

    public static void Serialize(BinaryWriter bw, CreatureStat stat)
    {
        bw.Write(stat.Value);
        bw.Write(stat.Max);
    }

    /// <summary>
    /// C# evaluates arguments left to right, so the first float read becomes Value, matching
    /// Serialize's order.
    /// </summary>
    public static CreatureStat Deserialize(BinaryReader br) => new CreatureStat(br.ReadSingle(), br.ReadSingle());

    public override bool Equals(object other)
    {
        return other is CreatureStat && Equals((CreatureStat)other);
    }

    /// <summary>
    /// Exact float comparison, so a stat with a NaN field is unequal to itself.
    /// </summary>
    public bool Equals(CreatureStat other) => Value == other.Value && Max == other.Max;

    public override int GetHashCode()
    {
        return HashCode.Combine(Value, Max);
    }

    public static bool operator ==(CreatureStat lhs, CreatureStat rhs) => lhs.Equals(rhs);

    public static bool operator !=(CreatureStat lhs, CreatureStat rhs) => !lhs.Equals(rhs);

    public static implicit operator Api4CreatureStat(CreatureStat stat) => new Api4CreatureStat {Max = stat.Max, Value = stat.Value};
    public static implicit operator CreatureStat(Api4CreatureStat stat) => new CreatureStat(stat.Value, stat.Max);
}

/*
 * Pairs a unit name with how many of that unit fit in one tile, and builds such pairs from
 * parallel name and size arrays.
 */
using Unity.Mathematics;

public struct DistanceUnit
{
    public readonly string Name;
    public readonly float NumberPerTile;

    public DistanceUnit(string name, float size)
    {
        Name = name;
        NumberPerTile = size;
    }

    public override string ToString()
    {
        return $"DistanceUnit{{ {Name} {NumberPerTile} }}";
    }

    public static DistanceUnit[] UnitsFromArrays(string[] lengthUnitNames, float[] lengthUnitSizes)
    {
        // A null array gives null rather than an empty array.
        if (lengthUnitNames == null || lengthUnitSizes == null)
            return null;
        // Extra entries in the longer array are dropped: 3 names and 2 sizes give 2 units.
        var minCount = math.min(lengthUnitNames.Length, lengthUnitSizes.Length);
        var units = new DistanceUnit[minCount];
        for (var i = 0; i < minCount; i++)
        {
            units[i] = new DistanceUnit(lengthUnitNames[i], lengthUnitSizes[i]);
        }

        return units;
    }
}

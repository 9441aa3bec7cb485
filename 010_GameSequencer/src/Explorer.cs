using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

/// <summary>
/// Grid helpers of the board: the map is the x/z plane in whole units, tiles under 0.7 wide snap
/// to half units, and creatures snap to cell centres or cell corners by their rounded size.
/// </summary>
public static class Explorer
{
    public static Vector2 RoundedVector2(Vector2 v)
    {
        return new Vector2(Mathf.Round(v.x), Mathf.Round(v.y));
    }

    public static Vector2 ConvertV3ToMapV2(Vector3 v)
    {
        return RoundedVector2(new Vector2(v.x, v.z));
    }

    /// <summary>
    /// Snaps x and z to whole units, or to half units on the axes asked for; y is kept.
    /// </summary>
    public static Vector3 ConvertV3ToHalfMapV3(Vector3 v, bool halfX, bool halfZ)
    {
        return new Vector3(halfX ? Mathf.Round(v.x * 2f) / 2f : Mathf.Round(v.x), v.y, halfZ ? Mathf.Round(v.z * 2f) / 2f : Mathf.Round(v.z));
    }

    /// <summary>
    /// Rounds down, except that a value within bias below the next whole number rounds up to it.
    /// </summary>
    public static float BiasRound(float bias, float value)
    {
        return Mathf.Floor(value + bias);
    }

    /// <summary>
    /// Creatures of odd (or under 1) rounded size stand on a cell centre, even sizes on a cell
    /// corner, so their base covers whole cells; y is kept.
    /// </summary>
    public static Vector3 RoundToCreatureGrid(Vector3 position, float roundedScale)
    {
        bool onCentre = roundedScale < 1f || (int)roundedScale % 2 == 1;
        float offset = onCentre ? 0.5f : 0f;
        return new Vector3(Mathf.Floor(position.x + 0.5f - offset) + offset, position.y, Mathf.Floor(position.z + 0.5f - offset) + offset);
    }

    /// <summary>
    /// The highest ground under the centre and corners of the bounds, cast down from their top,
    /// not counting the game object's own bodies; minHeight when nothing higher is hit.
    /// </summary>
    public static float GetHeightUnderGameObject(Bounds bounds, GameObject gameObject, float minHeight)
    {
        float height = minHeight;
        Vector3 min = bounds.min, max = bounds.max;
        Vector3[] points = { bounds.center, new Vector3(min.x, 0, min.z), new Vector3(min.x, 0, max.z), new Vector3(max.x, 0, min.z), new Vector3(max.x, 0, max.z) };
        foreach (Vector3 p in points)
        {
            float3 origin = new float3(p.x, max.y, p.z);
            if (BouncePhysics.Raycast(origin, new float3(0, -1, 0), out BouncePhysics.HitInfo hit, max.y - minHeight, CollisionFilter.Default)
                && (hit.POI == null || hit.POI.gameObject != gameObject))
            {
                height = Mathf.Max(height, hit.point.y);
            }
        }
        return height;
    }
}

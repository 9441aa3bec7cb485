/*
 * Geometry for a finite segment stored as an origin plus an offset, where its points are Origin +
 * t * Offset for t in [0,1]. It gives squared distances from a point or from another segment, with
 * the closest-point parameters clamped to the segment ends. It also tests the segment against a
 * Unity Bounds using slabs. When the other segment has zero length, the segment-to-segment
 * distance falls back on the point distance.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

public readonly struct LineSegment
{
    /// <summary>
    /// origin = A
    /// </summary>
    public readonly float3 Origin;

    /// <summary>
    /// offset = B - A
    /// </summary>
    public readonly float3 Offset;

    public LineSegment(float3 origin, float3 offset)
    {
        Origin = origin;
        Offset = offset;
    }

    /// <summary>
    /// Projects the point onto Offset. A projection of 0 or less means the closest point is Origin;
    /// a projection of |Offset|² or more means the far end; otherwise t = projection / |Offset|².
    /// Example: Origin 0, Offset (2,0,0) and point (1,1,0) give projection 2, t 0.5 and distance² 2
    /// - 0.5*2 = 1.
    /// </summary>
    public float DistanceSquared(float3 point, out float magnitudeAlongSegment)
    {
        float3 fromOrigin = point - Origin;
        float projection = math.dot(fromOrigin, Offset);
        if (projection <= 0f)
        {
            magnitudeAlongSegment = 0f;
            return math.dot(fromOrigin, fromOrigin);
        }

        float offsetSqr = math.dot(Offset, Offset);

        if (projection >= offsetSqr)
        {
            magnitudeAlongSegment = 1f;
            // Expands |fromOrigin - Offset|² so the far-end case reuses the dot products already
            // computed.
            return math.dot(fromOrigin, fromOrigin) - 2f * projection + offsetSqr;
        }

        magnitudeAlongSegment = projection / offsetSqr;
        return math.dot(fromOrigin, fromOrigin) - magnitudeAlongSegment * projection;
    }

    public float DistanceSquared(in LineSegment other) => DistanceSquared(in this, in other, out _, out _);

    public float DistanceSquared(in LineSegment other, out float s_c, out float t_c) => DistanceSquared(in this, in other, out s_c, out t_c);

    /// <summary>
    /// Finds s on segment0 and t on segment1 that minimise |w + s*Offset0 - t*Offset1|². Each is
    /// kept as a numerator over a denominator (u/sDenominator, v/tDenominator) so it can be clamped
    /// before dividing. Example: origins 0 and (1,1,0) with offsets (2,0,0) and (0,0,2) give a=c=4,
    /// b=0, d=-2, e=0, u=8 and v=0, so s is 0.5, t is 0 and distance² is 1.
    /// </summary>
    private static float DistanceSquared(in LineSegment segment0, in LineSegment segment1, out float s_c, out float t_c)
    {
        float3 w = segment0.Origin - segment1.Origin;
        float a = math.dot(segment0.Offset, segment0.Offset);
        float b = math.dot(segment0.Offset, segment1.Offset);
        float c = math.dot(segment1.Offset, segment1.Offset);
        float d = math.dot(segment0.Offset, w);
        float e = math.dot(segment1.Offset, w);
        float denominator = a * c - b * b;
        float u;
        float sDenominator, v, tDenominator;

        // A zero-length segment1 is a single point, so measure segment0 against that point.
        if (c <= float.Epsilon)
        {
            t_c = 0.0f;
            return segment0.DistanceSquared(segment1.Origin, out s_c);
        }

        // A near-zero denominator means the offsets are parallel, so s is fixed at 0 and t is
        // solved for that s.
        if (math.abs(denominator) <= float.Epsilon)
        {
            sDenominator = tDenominator = c;
            u = 0.0f;
            v = e;
        }
        else
        {
            sDenominator = tDenominator = denominator;
            u = b * e - c * d;
            v = a * e - b * d;
            if (u < 0.0)
            {
                u = 0.0f;
                v = e;
                tDenominator = c;
            }
            else if (u > sDenominator)
            {
                u = sDenominator;
                v = e + b;
                tDenominator = c;
            }
        }

        // When t is clamped to an end, s is solved again for that end and then clamped to [0,1].
        if (v < 0.0)
        {
            t_c = 0.0f;
            if (-d < 0.0)
                s_c = 0.0f;
            else if (-d > a)
                s_c = 1f;
            else
                s_c = -d / a;
        }
        else if (v > tDenominator)
        {
            t_c = 1f;
            if (-d + b < 0.0)
                s_c = 0.0f;
            else if (-d + b > a)
                s_c = 1f;
            else
                s_c = (-d + b) / a;
        }
        else
        {
            t_c = v / tDenominator;
            s_c = u / sDenominator;
        }

        float3 n = w + s_c * segment0.Offset - t_c * segment1.Offset;

        return math.dot(n, n);
    }

    public bool IntersectsBounds(Bounds bounds)
    {
        float tMin = 0f;
        float tMax = 1f;
        for (var i = 0; i < 3; ++i)
        {
            // Intersects the [0,1] parameter range with each axis slab. For a zero component the
            // inverse is infinite, so that axis leaves the range unchanged when the origin lies
            // strictly inside its slab and empties the range when the origin lies strictly
            // outside.
            var inverseOffset = 1f / Offset[i];
            float tNear;
            float tFar;
            // A negative direction reaches the max plane first, so near and far are swapped.
            if (inverseOffset >= 0)
            {
                tNear = (bounds.min[i] - Origin[i]) * inverseOffset;
                tFar = (bounds.max[i] - Origin[i]) * inverseOffset;
            }
            else
            {
                tNear = (bounds.max[i] - Origin[i]) * inverseOffset;
                tFar = (bounds.min[i] - Origin[i]) * inverseOffset;
            }

            if (tNear > tMin)
                tMin = tNear;
            if (tFar < tMax)
                tMax = tFar;
            if (tMin > tMax)
                return false;
        }

        return true;
    }
}

public static class LineSegmentExtensions
{
    public static bool Intersects(this Bounds bounds, LineSegment segment) => segment.IntersectsBounds(bounds);
}

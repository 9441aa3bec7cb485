/*
 * Extension helpers for Unity's Bounds and Rect: scaling, union, containment, intersection and
 * conversion to the Mathematics AABB. They also add Deconstruct methods so vector types split into
 * tuples, as CubeMap does with `var (isX, isY, isZ)` on a bool3.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.Mathematics {
    public static class Extensions {
        /// <summary>
        /// Takes the center in x and z and the floor in y, for a point resting under the box.
        /// </summary>
        public static float3 BottomCenter(this Bounds bounds) => math.float3(bounds.center.x, bounds.min.y, bounds.center.z);

        /// <summary>
        /// Scales the center as well as the size, so the box moves relative to the origin: center
        /// (2,0,0) and size 1 scaled by 2 give center (4,0,0) and size 2.
        /// </summary>
        public static Bounds Scaled(this Bounds bounds, float scale) => new Bounds(bounds.center*scale, bounds.size*scale);
        /// <summary>
        /// For axis-aligned boxes, holding both extreme corners means holding the whole box.
        /// </summary>
        public static bool Contains(this Bounds bounds, Bounds other) => bounds.Contains(other.min) && bounds.Contains(other.max);

        // Extensions Rect ////////////////////////////////////////////////////

        public static Rect Scale(this Rect rect, Vector2 scale) => new Rect(rect.position * scale, rect.size * scale);

        /// <summary>
        /// The position is scaled too, so the rect scales about the origin and not about its own
        /// corner.
        /// </summary>
        public static Rect Scale(this Rect rect, float scale) => new Rect(rect.position * scale, rect.size * scale);

        public static Rect Scale(this Rect rect, float x, float y) => rect.Scale(new Vector2(x, y));
        public static Rect Scale(this Rect rect, int2 scale) => rect.Scale(new Vector2(scale.x, scale.y));

        /// <summary>
        /// Lets `var (x, y) = v;` work on these Mathematics vector types.
        /// </summary>
        public static void Deconstruct(this int2 val, out int x, out int y) {
            x = val.x;
            y = val.y;
        }

        public static void Deconstruct(this int3 val, out int x, out int y, out int z) {
            x = val.x;
            y = val.y;
            z = val.z;
        }

        public static void Deconstruct(this int4 val, out int x, out int y, out int z, out int w) {
            x = val.x;
            y = val.y;
            z = val.z;
            w = val.w;
        }

        public static void Deconstruct(this float2 val, out float x, out float y) {
            x = val.x;
            y = val.y;
        }

        public static void Deconstruct(this float3 val, out float x, out float y, out float z) {
            x = val.x;
            y = val.y;
            z = val.z;
        }

        public static void Deconstruct(this float4 val, out float x, out float y, out float z, out float w) {
            x = val.x;
            y = val.y;
            z = val.z;
            w = val.w;
        }

        public static void Deconstruct(this bool2 val, out bool x, out bool y) {
            x = val.x;
            y = val.y;
        }

        public static void Deconstruct(this bool3 val, out bool x, out bool y, out bool z) {
            x = val.x;
            y = val.y;
            z = val.z;
        }

        public static void Deconstruct(this bool4 val, out bool x, out bool y, out bool z, out bool w) {
            x = val.x;
            y = val.y;
            z = val.z;
            w = val.w;
        }
        public static void Deconstruct(this short3 val, out short x, out short y, out short z) {
            x = val.x;
            y = val.y;
            z = val.z;
        }
        
        /// <summary>
        /// Takes the smallest mins and largest maxes to get the rect that covers both inputs.
        /// </summary>
        public static Rect Encapsulate(this Rect first, Rect second) {
            var min = math.min(first.min, second.min);
            var max = math.max(first.max, second.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// Grows the rect just enough to include the point; a point already inside leaves it
        /// unchanged.
        /// </summary>
        public static Rect Encapsulate(this Rect first, float2 point) {
            var min = math.min(first.min, point);
            var max = math.max(first.max, point);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// Bounds extents are half the size, which matches AABB.Extents, so no scaling is needed.
        /// </summary>
        public static AABB ToAABB(this Bounds bounds) => new AABB { Center = bounds.center, Extents = bounds.extents };

        public static Bounds ToBounds(this AABB aabb) => new Bounds { center = aabb.Center, extents = aabb.Extents };

        /// <summary>
        /// The overlap runs from the larger mins to the smaller maxes. For example, (0,0)-(2,2) and
        /// (1,1)-(3,3) give (1,1)-(2,2). Rects that only touch still return true, with a zero-width
        /// result.
        /// </summary>
        public static bool TryGetIntersection(this Rect first, Rect second, out Rect intersection) {
            float2 a = math.max(first.min, second.min);
            float2 b = math.min(first.max, second.max);
            if(math.any(b < a)) {
                intersection = default;
                return false;
            }
            intersection = Rect.MinMaxRect(a.x, a.y, b.x, b.y);
            return true;
        }
    }
}

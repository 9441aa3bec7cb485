/*
 * Math helpers for Unity code that mixes UnityEngine types (Mathf, Bounds, Ray, Camera) with
 * Unity.Mathematics vectors and short3. They cover rounding to int and short, componentwise short3
 * arithmetic, power-of-two rounding, box offset, overlap, union and transform, ray distances, and
 * world-to-screen projection. The methods are stateless and independent of each other, and the
 * only shared state is four readonly box constants. Projection needs a CameraJobData snapshot
 * built first from a Camera; ConvertWorldToScreenCoordinates then runs through the private
 * ConvertWorldToCameraCoordinates.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Mathematics;

using static Unity.Mathematics.math;
using float3 = Unity.Mathematics.float3;

namespace Bounce.Mathematics {
    /// <summary>
    /// Burst Math
    /// </summary>
    [BurstCompile]
    public static class bmath {
        #region Int conversions math rounding

        /// <summary>
        /// Floors toward negative infinity, so -1.5 gives -2 and 1.5 gives 1, unlike a plain int
        /// cast, which truncates toward zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int floorToInt(float v) {
            return Mathf.FloorToInt(v);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int ceilToInt(float v) {
            return Mathf.CeilToInt(v);
        }
        /// <summary>
        /// Mathf rounding sends exact halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int roundToInt(float v) {
            return Mathf.RoundToInt(v);
        }
        /// <summary>
        /// Rounds as a float first and then casts, with no range check, so the input must already
        /// lie within short range; the ceiling and round variants below share this rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short floorToShort(float v) {
            return (short)Mathf.Floor(v);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short ceilToShort(float v) {
            return (short)Mathf.Ceil(v);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short roundToShort(float v) {
            return (short)Mathf.Round(v);
        }

        #endregion Int conversions math rounding

        #region math type conversions
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 short3(short x, short y, short z) {
            return new short3(x, y, z);
        }

        /// <summary>
        /// Applies the scalar floor, ceiling and round rules to each component independently.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int3 floorToInt(float3 v) {
            return new int3(
                Mathf.FloorToInt(v.x),
                Mathf.FloorToInt(v.y),
                Mathf.FloorToInt(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int3 ceilToInt(float3 v) {
            return new int3(
                Mathf.CeilToInt(v.x),
                Mathf.CeilToInt(v.y),
                Mathf.CeilToInt(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int3 roundToInt(float3 v) {
            return new int3(
                Mathf.RoundToInt(v.x),
                Mathf.RoundToInt(v.y),
                Mathf.RoundToInt(v.z)
            );
        }

        /// <summary>
        /// Each component goes through the scalar short conversion above, so the same range rule
        /// applies per component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 floorToShort(float3 v) {
            return new short3(
                floorToShort(v.x),
                floorToShort(v.y),
                floorToShort(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 ceilToShort(float3 v) {
            return new short3(
                ceilToShort(v.x),
                ceilToShort(v.y),
                ceilToShort(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 roundToShort(float3 v) {
            return new short3(
                roundToShort(v.x),
                roundToShort(v.y),
                roundToShort(v.z)
            );
        }
        /// <summary>
        /// Only X and Z are snapped and Y passes through unchanged; e.g. (1.7, 2.4, -0.2) floors to
        /// (1, 2.4, -1).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 floorXZ(float3 v) {
            return new float3(
                Mathf.Floor(v.x),
                v.y,
                Mathf.Floor(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 ceilXZ(float3 v) {
            return new float3(
                Mathf.Ceil(v.x),
                v.y,
                Mathf.Ceil(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 roundXZ(float3 v) {
            return new float3(
                Mathf.Round(v.x),
                v.y,
                Mathf.Round(v.z)
            );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float3 abs(float3 v) {
            return new float3(
                Mathf.Abs(v.x),
                Mathf.Abs(v.y),
                Mathf.Abs(v.z)
            );
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short abs(short v) {
            return Math.Abs(v);
        }
        /// <summary>
        /// Deconstructs the difference of the two short3 values, then squares and sums the
        /// components before the square root; e.g. (3,4,0) and (0,0,0) give 5.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float distance(short3 a, short3 b) {
            var (x, y, z) = a - b;
            return Mathf.Sqrt(x * x + y * y + z * z);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 max(short3 lhs, short3 rhs) {
            return new short3(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y), Math.Max(lhs.z, rhs.z));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short3 min(short3 lhs, short3 rhs) {
            return new short3(Math.Min(lhs.x, rhs.x), Math.Min(lhs.y, rhs.y), Math.Min(lhs.z, rhs.z));
        }
        /// <summary>
        /// Caps each component at smax first, then raises it to smin; e.g. val 5, smin 0, smax 3
        /// gives min(5,3)=3, then max(0,3)=3. Where smin exceeds smax, smin wins.
        /// </summary>
        public static short3 clamp(short3 val, short3 smin, short3 smax) {
            return max(smin, min(val, smax));
        }

        /// <summary>
        /// The short components are promoted to int before adding, so 30000+30000+30000 gives 90000
        /// instead of wrapping within short.
        /// </summary>
        public static int csum(short3 vec) {
            return vec.x + vec.y + vec.z;
        }
        /// <summary>
        /// Each cproduct overload multiplies all components, as int for short3 and in the vector's
        /// own element type otherwise; e.g. int3 (2,3,4) gives 24.
        /// </summary>
        public static int cproduct(short3 vec) {
            return vec.x * vec.y * vec.z;
        }
        public static int cproduct(int2 vec) {
            return vec.x * vec.y;
        }
        public static int cproduct(int3 vec) {
            return vec.x * vec.y * vec.z;
        }
        public static float cproduct(float2 vec) {
            return vec.x * vec.y;
        }
        public static float cproduct(float3 vec) {
            return vec.x * vec.y * vec.z;
        }
        public static float cproduct(float4 vec) {
            return vec.x * vec.y * vec.z * vec.w;
        }

        /// <summary>
        /// Rounds up to nearest multiple where multiple is assumed to be a power of two.
        /// </summary>
        /// <param name="numToRound">
        /// The number you need to round up to the nearest multiple.
        /// </param>
        /// <param name="multiple">
        /// The mutliple, this must be a power of two.
        /// </param>
        /// <returns>
        /// Input rounded up to nearest multiple.
        /// </returns>
        /// <remarks>
        /// http://stackoverflow.com/questions/3407012/c-rounding-up-to-the-nearest-multiple-of-a-number
        /// </remarks>
        public static int RoundUpToNearestMultiple_MultipleMustBePow2(int numToRound, int multiple) {
            // Adding multiple-1 pushes any non-multiple past the next boundary, and ANDing with
            // -multiple clears the bits below the power-of-two bit. E.g. 20 with 16 gives 35 & -16
            // = 32, while 16 with 8 gives 23 & -8 = 16, so exact multiples stay put.
            return (numToRound + multiple - 1) & -multiple;
        }

        /// <invariant>
        /// Mutliple must be a power of two, and toRound must be a factor of some factor multiple of multiple.
        /// </invariant>
        /// <example>
        /// toRound = 17, multiple = 8.
        /// 17 + 8 - 1 = 24.
        /// -8 = ...1000. Therefore, all lower bits of (numToRound + multiple - 1) are set to 0.
        /// &lt;=> 24 = ...1000 = 1 * 16 + 1 * 8 + 0 * 4 + 0 * 2 + 0 * 1 = 24. 
        /// </example>
        public static int2 RoundUpToNearestMultiple_MultipleMustBePow2(int2 toRound, int multiple) {
            // Same rule per component, with the scalar multiple broadcast to both; e.g. (5,3) with
            // 4 gives (8,6) & -4 = (8,4).
            return (toRound + multiple - 1) & -multiple;
        }

        /// <summary>
        /// Compares squared lengths so the square root is taken only when the vector is too long;
        /// e.g. (3,4,0) with maxLength 2: 25 &gt; 4, divisor 5, result (1.2,1.6,0). Vectors at or
        /// under the limit, including zero, are returned as is.
        /// </summary>
        public static float3 clampLength(float3 vec, float maxLength) {
            float sqrMagnitude = lengthsq(vec);
            if (sqrMagnitude > maxLength * maxLength) {
                var divisor = sqrt(sqrMagnitude);
                float3 divided = vec / divisor;
                return divided * maxLength;
            }
            return vec;
        }
        /// <summary>
        /// Builds a fresh Bounds whose center is moved by offset; the extents are copied, so the
        /// size is unchanged.
        /// </summary>
        public static Bounds OffsetBounds(in Bounds bounds, in float3 offset) {
            Bounds startEndBounds = new Bounds();
            startEndBounds.center = (Vector3)offset + bounds.center;
            startEndBounds.extents = bounds.extents;
            return startEndBounds;
        }
        /// <summary>
        /// Inclusive test on all three axes, so boxes that only touch at a face, edge or corner
        /// count as intersecting.
        /// </summary>
        public static bool BoundsIntersect(in Bounds a, in Bounds b) {
            return a.min.x <= b.max.x && a.max.x >= b.min.x &&
                   a.min.y <= b.max.y && a.max.y >= b.min.y &&
                   a.min.z <= b.max.z && a.max.z >= b.min.z;
        }

        #endregion math type conversions

        /// <summary>
        /// MAXIMAL_BOUNDS and MAXIMAL_AABB sit at the origin with the largest float extents, so
        /// every overlap test in this class finds them overlapping any finite box.
        /// </summary>
        public static readonly Bounds MAXIMAL_BOUNDS = new Bounds() {
            center = Vector3.zero,
            extents = new float3(float.MaxValue)
        };
        public static readonly AABB MAXIMAL_AABB = new AABB() {
            Center = 0,
            Extents = float.MaxValue,
        };

        /// <summary>
        /// Negative extents put min at +float.MaxValue and max at -float.MaxValue. Taking min of
        /// mins and max of maxes with any other box, as Encapsulate does, therefore returns that
        /// other box unchanged, and no finite box overlaps these.
        /// </summary>
        public static readonly Bounds MAXIMALLY_INVERSE_BOUNDS = new Bounds() {
            center = Vector3.zero,
            extents = new Vector3(float.MinValue, float.MinValue, float.MinValue),
        };
        public static readonly AABB MAXIMALLY_INVERSE_AABB = new AABB() {
            Center = 0,
            Extents = float.MinValue,
        };

        /// <summary>
        /// Extension method; SetMinMax derives center and extents from the two corners, with float3
        /// converted to Vector3 implicitly.
        /// </summary>
        public static Bounds ToBounds(this MinMaxAABB aabb) {
            Bounds bounds = new Bounds();
            bounds.SetMinMax(aabb.Min, aabb.Max);
            return bounds;
        }

        /**<summary>
        Transforms a bounding box (represented as an AABB). The rotation calculation logic is essentially identical to that  
        used in <see cref="math.mul(float3x3, float3x3)"/>, but then translation is added afterwards since that doesn't need a 
        full matrix mult.
        </summary>
        */
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MinMaxAABB Transform(float4x4 transform, MinMaxAABB aabb) {
            // The 3x3 part of the matrix applies rotation and scale to the corners. Translation,
            // the c3 column, shifts Min and Max alike, so it is added once afterwards.
            MinMaxAABB result = Transform(new float3x3(transform), aabb);
            result.Min += transform.c3.xyz;
            result.Max += transform.c3.xyz;
            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static MinMaxAABB Transform(float3x3 transform, MinMaxAABB aabb) {
            // Each input axis adds one term per output axis: the matrix column scaled by the box's
            // min and by its max on that axis. The smaller product goes to Min and the larger to
            // Max, so summing the three axes gives the tight box around all eight transformed
            // corners without computing them. E.g. column (-1,0,0) with x range [1,3] gives xa -1
            // and xb -3, t false, so Min.x is -3 and Max.x is -1.
            float3 xa = transform.c0.xyz * aabb.Min.xxx;
            float3 xb = transform.c0.xyz * aabb.Max.xxx;
            bool3 t = xa < xb;
            // select returns its second argument where the mask is true, so Min takes xa where xa
            // is smaller and xb otherwise; on ties both choices are equal.
            MinMaxAABB result = new MinMaxAABB {
                Min = select(xb, xa, t),
                Max = select(xb, xa, !t)
            };

            // The Y and Z axes repeat the same step and accumulate onto the result.
            float3 ya = transform.c1.xyz * aabb.Min.yyy;
            float3 yb = transform.c1.xyz * aabb.Max.yyy;
            t = ya < yb;
            result.Min += select(yb, ya, t);
            result.Max += select(yb, ya, !t);

            float3 za = transform.c2.xyz * aabb.Min.zzz;
            float3 zb = transform.c2.xyz * aabb.Max.zzz;
            t = za < zb;
            result.Min += select(zb, za, t);
            result.Max += select(zb, za, !t);

            return result;
        }
        /// <param name="point">global point</param>
        /// <returns>distance between a point and a ray</returns>
        public static float DistanceToRay(Ray ray, float3 point) {
            // The cross product's length equals the perpendicular distance times the direction's
            // length, and Ray keeps its direction normalized. This gives the distance to the
            // infinite line through the ray, so points behind the origin are also measured to that
            // line.
            return length(math.cross(ray.direction, point - (float3)ray.origin));
        }

        /// <param name="point">global point</param>
        /// <returns>squared distance between a point and a ray</returns>
        public static float DistanceToRaySq(Ray ray, float3 point) {
            // Skips the square root, so compare against a squared threshold; e.g. a radius of 2
            // means testing against 4.
            return lengthsq(math.cross(ray.direction, point - (float3)ray.origin));
        }

        /// <summary>
        /// Z component of the 3D cross product of (a,0) and (b,0): positive when b turns
        /// counterclockwise from a, negative when clockwise, zero when parallel; e.g. (1,0) and
        /// (0,1) give 1.
        /// </summary>
        public static float cross(float2 a, float2 b) {
            return a.x * b.y - a.y * b.x;
        }

        /// <summary>
        /// Copies the camera's position, axes, projection and pixel size into readonly fields, so
        /// the projection math below needs no Camera object; the values reflect the camera only at
        /// construction time.
        /// </summary>
        public readonly struct CameraJobData {
            public readonly float3 Position, Up, Right, Forward;
            public readonly float4x4 ProjectionMatrix;
            public readonly float PixelWidth, PixelHeight;
            public CameraJobData(Camera camera) {
                var cameraTransform = camera.transform;
                Position = cameraTransform.position;

                Up = cameraTransform.up;
                Right = cameraTransform.right;
                Forward = cameraTransform.forward;

                ProjectionMatrix = camera.projectionMatrix;
                PixelHeight = camera.pixelHeight;
                PixelWidth = camera.pixelWidth;
            }
        }

        /// <summary>
        /// Takes a world point to camera space, applies the projection and divides by w to reach
        /// normalized device coordinates in [-1,1], then maps those to pixels; e.g. ndc.x -1 gives
        /// 0, 0 gives PixelWidth/2 and 1 gives PixelWidth. The returned z is the negated
        /// camera-space z, which is positive for points in front because the camera looks down -Z.
        /// </summary>
        public static float3 ConvertWorldToScreenCoordinates(in CameraJobData camera, in float3 point) {
            float4 pointInCameraCoordinates = ConvertWorldToCameraCoordinates(camera, point);
            float4 projected = math.mul(camera.ProjectionMatrix, pointInCameraCoordinates);
            float4 ndc = projected / projected.w;
            return new float3(
                camera.PixelWidth / 2 *
                    (ndc.x + 1),
                camera.PixelHeight / 2 *
                    (ndc.y + 1),
                -pointInCameraCoordinates.z
            );
        }
        /// <summary>
        /// Subtracts the camera position first, then rotates. The columns are filled so that the
        /// matrix rows are Right, Up and -Forward, giving (dot(Right,p), dot(Up,p),
        /// -dot(Forward,p), 1), the right-handed view space that camera.projectionMatrix works in.
        /// w stays 1 because c3 keeps its identity value.
        /// </summary>
        private static float4 ConvertWorldToCameraCoordinates(in CameraJobData camera, float3 point) {
            float4 pointRelativeToCameraWorld = new float4(point - camera.Position, 1);
            float4x4 cameraRelativeToWorld = float4x4.identity;
            cameraRelativeToWorld.c0 =
                new float4(camera.Right.x, camera.Up.x, -camera.Forward.x, 0);
            cameraRelativeToWorld.c1 =
                new float4(camera.Right.y, camera.Up.y, -camera.Forward.y, 0);
            cameraRelativeToWorld.c2 =
                new float4(camera.Right.z, camera.Up.z, -camera.Forward.z, 0);

            return math.mul(cameraRelativeToWorld, pointRelativeToCameraWorld);
        }

        

        /// <summary>
        /// Subtracting short.MinValue maps the short range onto [0, 65535], and the uint cast turns
        /// anything below it into a huge value, so one comparison checks both ends. E.g. -32768
        /// maps to 0 and passes, 32768 maps to 65536 and fails, and -32769 maps to -1, read as
        /// 4294967295, and fails. On failure dst is 0.
        /// </summary>
        public static bool TryToInt16(int src, out short dst) {
            if ((uint)(src - short.MinValue) <= ((uint)short.MaxValue - short.MinValue)) {
                dst = (short)src;
                return true;
            }

            dst = default;
            return false;
        }

        /// <summary>
        /// A uint is never negative, so only the upper bound of 32767 is checked; subtracting 0 has
        /// no effect.
        /// </summary>
        public static bool TryToInt16(uint src, out short dst) {
            if ((src - 0) <= ((uint)short.MaxValue - 0)) {
                dst = (short)src;
                return true;
            }

            dst = default;
            return false;
        }

        /// <summary>
        /// Direct two-sided range check; on failure dst is 0.
        /// </summary>
        public static bool TryToInt16(long src, out short dst) {
            if (src >= short.MinValue && src <= short.MaxValue) {
                dst = (short)src;
                return true;
            }

            dst = default;
            return false;
        }

        /// <summary>
        /// Only the upper bound applies to an unsigned source.
        /// </summary>
        public static bool TryToInt16(ulong src, out short dst) {
            if (src <= (ulong)short.MaxValue) {
                dst = (short)src;
                return true;
            }
            dst = default;
            return false;
        }
        /// <summary>
        /// Boxes overlap when, on every axis, each max reaches the other's min. &amp; combines the
        /// bool3 masks per component and all requires every axis, with touching counted as overlap.
        /// </summary>
        public static bool Overlaps(AABB a, AABB b) => all(a.Max >= b.Min & a.Min <= b.Max);
        public static bool Overlaps(MinMaxAABB a, MinMaxAABB b) => all(a.Max >= b.Min & a.Min <= b.Max);
        /// <summary>
        /// Bounds min and max are computed properties, so they are read once into locals. The
        /// result is overlap unless one box lies strictly past the other on some axis, matching
        /// BoundsIntersect.
        /// </summary>
        public static bool Overlaps(Bounds a, Bounds b) {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return !(amin.x > bmax.x || bmin.x > amax.x || amin.y > bmax.y ||
                     bmin.y > amax.y || amin.z > bmax.z || bmin.z > amax.z);
        }
        /// <summary>
        /// Builds the union from the min of mins and the max of maxes, then converts the MinMaxAABB
        /// to AABB on return. Starting from MAXIMALLY_INVERSE_AABB and encapsulating each box in
        /// turn yields their combined bounds.
        /// </summary>
        public static AABB Encapsulate(AABB a, AABB b) {
            MinMaxAABB encapsulatedMinMax = new MinMaxAABB() {
                Min = math.min(a.Min, b.Min),
                Max = math.max(a.Max, b.Max),
            };
            return encapsulatedMinMax;
        }
    }
}

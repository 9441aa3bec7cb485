/*
 * Checks the math helpers by feeding them small known inputs. The inputs cover wrapping byte3 and
 * ushort3 vectors, bam angles that wrap at ±180°, and bmath rounding, range checks and box
 * transforms. The later tests cover MinMaxAABB merging and conversion to and from AABB, OBB
 * overlap tests, and frustum culling of boxes against planes from an identity matrix. Each test
 * stands alone and shares no state with the others.
 */
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Rendering;
using UnityEngine;
using Xunit;

namespace Tests.Bounce006
{
    public class MathTests
    {
        [Fact]
        public void Byte3ArithmeticWrapsAndOrdersLexically()
        {
            var a = new byte3(250, 1, 2);
            // Per component mod 256: 250 + 10 = 260, which wraps to 4.
            Assert.True((a + (byte)10).Equals(new byte3(4, 11, 12)));
            // 0 - 1 wraps to 255.
            Assert.True((new byte3(0, 0, 0) - new byte3(1, 0, 0)).Equals(new byte3(255, 0, 0)));
            // x is compared first: 1 < 2 decides the result, even though y and z are larger.
            Assert.Equal(-1, new byte3(1, 255, 255).CompareTo(new byte3(2, 0, 0)));
            // With x and y equal, z decides: 4 > 3 gives 1.
            Assert.Equal(1, new byte3(1, 2, 4).CompareTo(new byte3(1, 2, 3)));
            // == compares each component and returns a bool3, not one bool.
            Assert.Equal(new bool3(true, false, true), a == new byte3(250, 9, 2));
            var s = a.zyxx;
            Assert.Equal((2, 1, 250, 250), (s.x, s.y, s.z, s.w));
            // 256 does not fit a byte, and the conversion throws instead of wrapping.
            Assert.Throws<System.OverflowException>(() => new byte3(new float3(256, 0, 0)));
        }

        [Fact]
        public void Ushort3ArithmeticWrapsAndCompares()
        {
            var a = new ushort3(65535, 3, 4);
            // 65535 + 1 wraps to 0.
            Assert.True((a + (ushort)1).Equals(new ushort3(0, 4, 5)));
            Assert.Equal(5f, new ushort3(3, 4, 0).magnitude);
            // 3 × 65535² = 12,884,508,675, which does not fit in int or uint, so sqrMagnitude is
            // compared as a long.
            Assert.Equal(3L * 65535 * 65535, new ushort3(65535).sqrMagnitude);
            Assert.Equal(65535f * System.MathF.Sqrt(3), new ushort3(65535).magnitude, 1f);
            Assert.Equal(-1, new ushort3(1, 9, 9).CompareTo(new ushort3(2, 0, 0)));
            // From uint only the low 16 bits remain: 70000 - 65536 = 4464.
            Assert.True(new ushort3(new uint3(70000, 1, 2)).Equals(new ushort3(4464, 1, 2)));
        }

        [Fact]
        public void BamWrapsAroundAndConverts()
        {
            var a = bam.FromDegrees(170);
            // 170° + 20° = 190°, which reads back as -170°.
            var sum = a + bam.FromDegrees(20);
            Assert.Equal(-170f, sum.ToDegrees(), 1);
            // 270° and -90° are the same angle, as are -270° and 90°.
            Assert.Equal(bam.FromDegrees(-90), bam.FromDegrees(270));
            Assert.Equal(bam.FromDegrees(90), bam.FromDegrees(-270));
            Assert.Equal(math.PI / 2, bam.FromRadians(math.PI / 2).ToRadians(), 3);
            // Adding per axis gives y 190°, shown as -170°, and z -45° + 45° = 0°.
            var b3 = bam3.FromEulerDegrees(new float3(90, 190, -45)) + bam3.FromEulerDegrees(new float3(0, 0, 45));
            var e = b3.ToEulerDegrees();
            Assert.Equal(90f, e.x, 1); Assert.Equal(-170f, e.y, 1); Assert.Equal(0f, e.z, 1);
        }

        [Fact]
        public void BmathRoundsTransformsAndRangeChecks()
        {
            // The floor of -1.5 is -2 and the floor of 1.5 is 1; 3 stays 3.
            Assert.Equal(new short3(-2, 1, 3), bmath.floorToShort(new float3(-1.5f, 1.5f, 3f)));
            // 17 rounds up to 24, the next multiple of 8.
            Assert.Equal(24, bmath.RoundUpToNearestMultiple_MultipleMustBePow2(17, 8));
            // A length of 10 is cut to 4 along the same direction. A vector shorter than the limit
            // comes back unchanged.
            Assert.Equal(new float3(0, 4, 0), bmath.clampLength(new float3(0, 10, 0), 4));
            Assert.Equal(new float3(0, 1, 0), bmath.clampLength(new float3(0, 1, 0), 4));
            // -32768 is the lowest Int16 and converts. 32768 is one past the highest and is
            // refused, as is 40000 given as a uint.
            Assert.True(bmath.TryToInt16(-32768, out var s) && s == -32768);
            Assert.False(bmath.TryToInt16(32768, out _));
            Assert.False(bmath.TryToInt16(40000u, out _));
            // 90 degrees about y, then translated by (10,0,0): x range [0,1] goes to z range [-1,0].
            var m = float4x4.TRS(new float3(10, 0, 0), quaternion.RotateY(math.PI / 2), 1);
            // RotateY by 90° maps (x, y, z) to (z, y, -x). The z range [0, 3] becomes x [0, 3],
            // shifted by 10 to [10, 13], and the x range [0, 1] becomes z [-1, 0].
            var box = bmath.Transform(m, new MinMaxAABB { Min = new float3(0, 0, 0), Max = new float3(1, 2, 3) });
            Assert.True(math.all(math.abs(box.Min - new float3(10, 0, -1)) < 1e-5f), box.Min.ToString());
            Assert.True(math.all(math.abs(box.Max - new float3(13, 2, 0)) < 1e-5f), box.Max.ToString());
        }

        [Fact]
        public void MinMaxAABBEncapsulatesAndConverts()
        {
            // Starts empty. The point (1, 2, 3) and the box from (-1, 0, 0) to (0, 5, 1) merge
            // into the box from (-1, 0, 0) to (1, 5, 3), whose center is (0, 2.5, 1.5).
            var box = MinMaxAABB.Empty;
            Assert.True(box.IsEmpty);
            box.Encapsulate(new float3(1, 2, 3));
            box.Encapsulate(new MinMaxAABB { Min = new float3(-1, 0, 0), Max = new float3(0, 5, 1) });
            Assert.False(box.IsEmpty);
            AABB aabb = box;
            Assert.Equal(new float3(0, 2.5f, 1.5f), aabb.Center);
            // Converting back to MinMaxAABB must give the same box.
            MinMaxAABB back = aabb;
            Assert.Equal(box, back);
        }

        [Fact]
        public void ObbIntersectsOverlappingAndSeparatedBoxes()
        {
            var rotated = OBB.FromCenterExtentsQuat(float3.zero, new float3(1, 1, 1), Quaternion.Euler(0, 45, 0));
            // The rotated corner reaches sqrt(2) along x: a box at 2.3 touches it, one at 2.5 does not.
            var near = new OBB(new Bounds(new Vector3(2.3f, 0, 0), Vector3.one * 2));
            var far = new OBB(new Bounds(new Vector3(2.5f, 0, 0), Vector3.one * 2));
            Assert.True(rotated.Intersects(near));
            Assert.False(rotated.Intersects(far));
            // Separated only along an edge-cross axis, not along any face axis.
            var tiltX = new OBB(new Bounds(Vector3.zero, Vector3.one * 2), Quaternion.Euler(45, 0, 0));
            Assert.False(tiltX.Intersects(new OBB(new Bounds(new Vector3(0, 0, 3), Vector3.one * 2), Quaternion.Euler(0, 45, 0))));
            Assert.True(tiltX.Intersects(new OBB(new Bounds(new Vector3(0, 0, 2.7f), Vector3.one * 2), Quaternion.Euler(0, 45, 0))));
            // The overload that takes a plain Bounds must agree with the OBB built from the same
            // Bounds.
            Assert.True(rotated.Intersects(new Bounds(new Vector3(2.3f, 0, 0), Vector3.one * 2)));
            Assert.False(rotated.Intersects(new Bounds(new Vector3(2.5f, 0, 0), Vector3.one * 2)));
            var enc = rotated.EnclosingBounds();
            // The 45° cube's corners reach √2 ≈ 1.414214 along x, so that is the enclosing box's x
            // extent.
            Assert.Equal(1.414214f, enc.extents.x, 4);
        }

        [Fact]
        public unsafe void CullingSortsBoxesInPartialAndOut()
        {
            // Identity projection: the frustum is the cube [-1, 1] on every axis.
            var planes = new NativeArray<Plane>(6, Allocator.Temp);
            CullingUtilities.CalculateFrustumPlanes(Matrix4x4.identity, planes);
            // A normal of +x with distance 1 gives the plane x = -1; points with x + 1 ≥ 0 are on
            // its inner side.
            Assert.Equal(new Vector3(1, 0, 0), planes[0].normal);
            Assert.Equal(1f, planes[0].distance);
            var packets = FrustumPlanes.BuildSOAPlanePackets(planes, Allocator.Temp);
            // The view wraps the packet memory directly, so the packets must stay alive while it
            // is used.
            var view = new NativeRefView<FrustumPlanes.PlanePacket4>((FrustumPlanes.PlanePacket4*)packets.GetUnsafePtr(), packets.Length);
            // With extents 0.25, the box at 0 spans [-0.25, 0.25] and is inside. The box at 1
            // spans [0.75, 1.25] and crosses x = 1. The box at 2 spans [1.75, 2.25] and is
            // outside.
            AABB Box(float x) => new AABB { Center = new float3(x, 0, 0), Extents = new float3(0.25f) };
            Assert.Equal(FrustumPlanes.IntersectResult.In, CullingUtilities.Intersect2(view, Box(0)));
            Assert.Equal(FrustumPlanes.IntersectResult.Partial, CullingUtilities.Intersect2(view, Box(1)));
            Assert.Equal(FrustumPlanes.IntersectResult.Out, CullingUtilities.Intersect2(view, Box(2)));
        }
    }
}

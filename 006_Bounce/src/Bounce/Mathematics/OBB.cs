using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;

namespace Bounce.Mathematics {
    /**
    * <summary>
    * A structure that encapsulates an Oriented Bounding Box, including
    * center, extents, and its axises.
    * </summary>
    */
    public struct OBB {
        public float3 Center;
        public float3 LocalExtents;
        public float3 AxisX;
        public float3 AxisY;
        public float3 AxisZ;
        
        /// <summary>
        /// Axis-aligned box: the axes are the world basis.
        /// </summary>
        public OBB(Bounds bounds) {
            Center = bounds.center;
            LocalExtents = bounds.extents;
            AxisX = math.float3(1, 0, 0);
            AxisY = math.float3(0, 1, 0);
            AxisZ = math.float3(0, 0, 1);
        }

        /// <summary>
        /// The rotated basis is re-orthonormalized to remove float drift in the quaternion product.
        /// </summary>
        public OBB(Bounds bounds, Quaternion quat) {
            Center = bounds.center;
            LocalExtents = bounds.extents;
            Vector3 x = quat * math.float3(1.0f, 0.0f, 0.0f);
            Vector3 y = quat * math.float3(0.0f, 1.0f, 0.0f);
            Vector3 z = quat * math.float3(0.0f, 0.0f, 1.0f);
            Vector3.OrthoNormalize(ref x, ref y, ref z);
            AxisX = x;
            AxisY = y;
            AxisZ = z;
        }

        public static OBB FromCenterExtentsQuat(float3 center, float3 extents, Quaternion quat) {
            Vector3 x = quat * math.float3(1.0f, 0.0f, 0.0f);
            Vector3 y = quat * math.float3(0.0f, 1.0f, 0.0f);
            Vector3 z = quat * math.float3(0.0f, 0.0f, 1.0f);
            Vector3.OrthoNormalize(ref x, ref y, ref z);
            return new OBB() {
                Center = center, 
                LocalExtents = extents, 
                AxisX = x, 
                AxisY = y,
                AxisZ = z
            };
        }

        /// <summary>
        /// World AABB of the box; each half-size is the summed absolute axis contributions, so a
        /// box rotated 45 degrees about Y with extents (1,1,1) gets about 1.414 on x and z.
        /// </summary>
        public Bounds EnclosingBounds() {
            float3 extents = abs(AxisX * LocalExtents.x) + abs(AxisY * LocalExtents.y) + abs(AxisZ * LocalExtents.z);
            return new Bounds(Center, extents * 2);
        }

        /// <summary>
        /// Separating-axis test over 15 axes: 3 face axes of each box plus 9 edge cross products.
        /// </summary>
        public unsafe bool Intersects(OBB bounds, float epsilon = 0.0001f) {
            float3x3 R = new float3x3();
            // Reads AxisX, AxisY and AxisZ as a three-element array, so those fields must stay
            // declared together and in that order.
            fixed (float3* a0 = &AxisX) {
                float3* a1 = &bounds.AxisX;
                for (int i = 0; i < 3; i++) {
                    for (int j = 0; j < 3; j++) {
                        // R[i][j] is the cosine between axis i of this box and axis j of the
                        // other, giving the other box's orientation in this box's frame.
                        R[i][j] = dot(a0[i], a1[j]);
                    }
                }
            }

            // Compute translation vector
            float3 t = bounds.Center - Center;
            // Bring translation into a's coordinate frame
            fixed (float3* a = &AxisX) {
                t = math.float3(math.dot(t, a[0]), math.dot(t, a[1]), math.dot(t, a[2]));
            }
            // Compute common subexpressions. Add in an epsilon term to
            // counteract arithmetic errors when two edges are parallel and
            // their cross product is (near) null

            float3x3 AbsR = new float3x3();
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    // The epsilon padding only makes the test more likely to report overlap, never
                    // less.
                    AbsR[i][j] = abs(R[i][j]) + epsilon;
                }
            }
            // Test axes L = A0, L = A1, L = A2
            for (int i = 0; i < 3; i++) {
                float ra = LocalExtents[i];
                float rb = dot(bounds.LocalExtents, AbsR[i]);
                // Returns early on the first separating axis; overlap is reported only when all 15
                // fail to separate.
                if (abs(t[i]) > ra + rb) return false;
            }
            // Test axes L = B0, L = B1, L = B2
            for (int i = 0; i < 3; i++) {
                float ra = LocalExtents[0] * AbsR[0][i] + LocalExtents[1] * AbsR[1][i] + LocalExtents[2] * AbsR[2][i];
                float rb = bounds.LocalExtents[i];
                
                if (abs(t.x * R[0][i] + t.y * R[1][i] + t.z * R[2][i]) > ra + rb) return false;
            }

            // Test axis L = A0 x B0
            float ra0 = LocalExtents.y * AbsR[2][0] + LocalExtents.z * AbsR[1][0];
            float rb0 = bounds.LocalExtents.y * AbsR[0][2] + bounds.LocalExtents.z * AbsR[0][1];
            if (abs(t.z * R[1][0] - t.y * R[2][0]) > ra0 + rb0) return false;
            // Test axis L = A0 x B1
            ra0 = LocalExtents.y * AbsR[2][1] + LocalExtents.z * AbsR[1][1];
            rb0 = bounds.LocalExtents.x * AbsR[0][2] + bounds.LocalExtents.z * AbsR[0][0];
            if (abs(t.z * R[1][1] - t.y * R[2][1]) > ra0 + rb0) return false;
            // Test axis L = A0 x B2
            ra0 = LocalExtents.y * AbsR[2][2] + LocalExtents.z * AbsR[1][2];
            rb0 = bounds.LocalExtents.x * AbsR[0][1] + bounds.LocalExtents.y * AbsR[0][0];
            if (abs(t.z * R[1][2] - t.y * R[2][2]) > ra0 + rb0) return false;
            // Test axis L = A1 x B0
            float ra1 = LocalExtents.x * AbsR[2][0] + LocalExtents.z * AbsR[0][0];
            float rb1 = bounds.LocalExtents.y * AbsR[1][2] + bounds.LocalExtents.z * AbsR[1][1];
            if (abs(t.x * R[2][0] - t.z * R[0][0]) > ra1 + rb1) return false;
            // Test axis L = A1 x B1
            ra1 = LocalExtents.x * AbsR[2][1] + LocalExtents.z * AbsR[0][1];
            rb1 = bounds.LocalExtents.x * AbsR[1][2] + bounds.LocalExtents.z * AbsR[1][0];
            if (abs(t.x * R[2][1] - t.z * R[0][1]) > ra1 + rb1) return false;
            // Test axis L = A1 x B2
            ra1 = LocalExtents.x * AbsR[2][2] + LocalExtents.z * AbsR[0][2];
            rb1 = bounds.LocalExtents.x * AbsR[1][1] + bounds.LocalExtents.y * AbsR[1][0];
            if (abs(t.x * R[2][2] - t.z * R[0][2]) > ra1 + rb1) return false;
            // Test axis L = A2 x B0
            float ra2 = LocalExtents.x * AbsR[1][0] + LocalExtents.y * AbsR[0][0];
            float rb2 = bounds.LocalExtents.y * AbsR[2][2] + bounds.LocalExtents.z * AbsR[2][1];
            if (abs(t.y * R[0][0] - t.x * R[1][0]) > ra2 + rb2) return false;
            // Test axis L = A2 x B1
            ra2 = LocalExtents.x * AbsR[1][1] + LocalExtents.y * AbsR[0][1];
            rb2 = bounds.LocalExtents.x * AbsR[2][2] + bounds.LocalExtents.z * AbsR[2][0];
            if (abs(t.y * R[0][1] - t.x * R[1][1]) > ra2 + rb2) return false;
            // Test axis L = A2 x B2
            ra2 = LocalExtents.x * AbsR[1][2] + LocalExtents.y * AbsR[0][2];
            rb2 = bounds.LocalExtents.x * AbsR[2][1] + bounds.LocalExtents.y * AbsR[2][0];
            if (abs(t.y * R[0][2] - t.x * R[1][2]) > ra2 + rb2) return false;
            // Since no separating axis is found, the OBBs must be intersecting
            return true;
        }
        
        /// <summary>
        /// Same test with the other box's axes fixed to the world basis, so R holds this box's axes
        /// expressed in world coordinates.
        /// </summary>
        public unsafe bool Intersects(Bounds b, float epsilon = 0.0001f) {
            float3 axis0 = float3(1.0f, 0.0f, 0.0f);
            float3 axis1 = float3(0.0f, 1.0f, 0.0f);
            float3 axis2 = float3(0.0f, 0.0f, 1.0f);
            
            float3* axises = stackalloc float3[] { axis0, axis1, axis2 };
            float3 bCenter = b.center;
            float3 bExtents = b.extents;
            float3x3 R = new float3x3();
            fixed (float3* a0 = &AxisX)
            {
                float3* a1 = axises;
                for (int i = 0; i < 3; i++) {
                    for (int j = 0; j < 3; j++) {
                        R[i][j] = dot(a0[i], a1[j]);
                    }
                }
            }

            // Compute translation vector
            float3 t = bCenter - Center;
            // Bring translation into a's coordinate frame
            fixed (float3* a = &AxisX)
                t = math.float3(math.dot(t, a[0]), math.dot(t, a[1]), math.dot(t, a[2]));
            
            // Compute common subexpressions. Add in an epsilon term to
            // counteract arithmetic errors when two edges are parallel and
            // their cross product is (near) null
            float3x3 AbsR = new float3x3();
            for (int i = 0; i < 3; i++) {
                for (int j = 0; j < 3; j++) {
                    AbsR[i][j] = abs(R[i][j]) + epsilon;
                }
            }
            // Test axes L = A0, L = A1, L = A2
            for (int i = 0; i < 3; i++) {
                float ra = LocalExtents[i];
                float rb = dot(bExtents, AbsR[i]);
                if (abs(t[i]) > ra + rb) return false;
            }
            // Test axes L = B0, L = B1, L = B2
            for (int i = 0; i < 3; i++) {
                float ra = LocalExtents[0]*AbsR[0][i] + LocalExtents[1]*AbsR[1][i] + LocalExtents[2]*AbsR[2][i];
                float rb = bExtents[i];
                
                if (abs(t.x*R[0][i] + t.y*R[1][i] + t.z*R[2][i]) > ra + rb) return false;
            }

            // Test axis L = A0 x B0
            float ra0 = LocalExtents.y*AbsR[2][0] + LocalExtents.z*AbsR[1][0];
            float rb0 = bExtents.y*AbsR[0][2] + bExtents.z*AbsR[0][1];
            if (abs(t.z*R[1][0] - t.y*R[2][0]) > ra0 + rb0) return false;
            // Test axis L = A0 x B1
            ra0 = LocalExtents.y*AbsR[2][1] + LocalExtents.z*AbsR[1][1];
            rb0 = bExtents.x*AbsR[0][2] + bExtents.z*AbsR[0][0];
            if (abs(t.z*R[1][1] - t.y*R[2][1]) > ra0 + rb0) return false;
            // Test axis L = A0 x B2
            ra0 = LocalExtents.y*AbsR[2][2] + LocalExtents.z*AbsR[1][2];
            rb0 = bExtents.x*AbsR[0][1] + bExtents.y*AbsR[0][0];
            if (abs(t.z*R[1][2] - t.y*R[2][2]) > ra0 + rb0) return false;
            // Test axis L = A1 x B0
            float ra1 = LocalExtents.x*AbsR[2][0] + LocalExtents.z*AbsR[0][0];
            float rb1 = bExtents.y*AbsR[1][2] + bExtents.z*AbsR[1][1];
            if (abs(t.x*R[2][0] - t.z*R[0][0]) > ra1 + rb1) return false;
            // Test axis L = A1 x B1
            ra1 = LocalExtents.x*AbsR[2][1] + LocalExtents.z*AbsR[0][1];
            rb1 = bExtents.x*AbsR[1][2] + bExtents.z*AbsR[1][0];
            if (abs(t.x*R[2][1] - t.z*R[0][1]) > ra1 + rb1) return false;
            // Test axis L = A1 x B2
            ra1 = LocalExtents.x*AbsR[2][2] + LocalExtents.z*AbsR[0][2];
            rb1 = bExtents.x*AbsR[1][1] + bExtents.y*AbsR[1][0];
            if (abs(t.x*R[2][2] - t.z*R[0][2]) > ra1 + rb1) return false;
            // Test axis L = A2 x B0
            float ra2 = LocalExtents.x*AbsR[1][0] + LocalExtents.y*AbsR[0][0];
            float rb2 = bExtents.y*AbsR[2][2] + bExtents.z*AbsR[2][1];
            if (abs(t.y*R[0][0] - t.x*R[1][0]) > ra2 + rb2) return false;
            // Test axis L = A2 x B1
            ra2 = LocalExtents.x*AbsR[1][1] + LocalExtents.y*AbsR[0][1];
            rb2 = bExtents.x*AbsR[2][2] + bExtents.z*AbsR[2][0];
            if (abs(t.y*R[0][1] - t.x*R[1][1]) > ra2 + rb2) return false;
            // Test axis L = A2 x B2
            ra2 = LocalExtents.x*AbsR[1][2] + LocalExtents.y*AbsR[0][2];
            rb2 = bExtents.x*AbsR[2][1] + bExtents.y*AbsR[2][0];
            if (abs(t.y*R[0][2] - t.x*R[1][2]) > ra2 + rb2) return false;
            // Since no separating axis is found, the OBBs must be intersecting
            return true;
        }
    }
}

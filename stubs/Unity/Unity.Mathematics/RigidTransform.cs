// Stand-in for RigidTransform (Unity.Mathematics): a rotation and a translation, with real composition.
using System;

namespace Unity.Mathematics {
    [Serializable]
    public struct RigidTransform {
        public quaternion rot;
        public float3 pos;

        public static readonly RigidTransform identity = new RigidTransform(quaternion.identity, float3.zero);

        public RigidTransform(quaternion rotation, float3 translation) { rot = rotation; pos = translation; }
        public RigidTransform(float3x3 rotation, float3 translation) { rot = new quaternion(rotation); pos = translation; }

        /// <summary>Keeps the rotation and the translation of the matrix; any scale is lost.</summary>
        public RigidTransform(float4x4 transform) {
            // Normalizing the columns drops a (positive) scale before reading the rotation.
            rot = new quaternion(new float3x3(math.normalize(transform.c0.xyz), math.normalize(transform.c1.xyz), math.normalize(transform.c2.xyz)));
            pos = transform.c3.xyz;
        }

        public override string ToString() => $"RigidTransform(({rot.value.x}f, {rot.value.y}f, {rot.value.z}f, {rot.value.w}f),  ({pos.x}f, {pos.y}f, {pos.z}f))";
    }
}

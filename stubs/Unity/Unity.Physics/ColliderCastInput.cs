// Stand-in for ColliderCastInput (com.unity.physics): a collider swept from Start to End at an orientation; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct ColliderCastInput
    {
        public Collider* Collider;
        public float3 Start;
        public float3 End;
        public quaternion Orientation;
    }
}

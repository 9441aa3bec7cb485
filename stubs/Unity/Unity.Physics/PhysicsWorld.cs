// Stand-in for PhysicsWorld (com.unity.physics): the bodies (dynamic first, then static) and the motions of the dynamic ones in native memory; queries are answered against them for real.
using System;
using Unity.Collections;

namespace Unity.Physics
{
    public struct PhysicsWorld : IDisposable
    {
        NativeArray<RigidBody> m_Bodies;
        NativeArray<MotionData> m_MotionDatas;
        NativeArray<MotionVelocity> m_MotionVelocities;
        int m_NumDynamicBodies;
        int m_NumStaticBodies;

        public PhysicsWorld(int numStaticBodies, int numDynamicBodies, int numJoints)
        {
            m_Bodies = default;
            m_MotionDatas = default;
            m_MotionVelocities = default;
            m_NumDynamicBodies = 0;
            m_NumStaticBodies = 0;
            Reset(numStaticBodies, numDynamicBodies, numJoints);
        }

        public int NumBodies => m_NumDynamicBodies + m_NumStaticBodies;
        public int NumDynamicBodies => m_NumDynamicBodies;
        public int NumStaticBodies => m_NumStaticBodies;

        public NativeArray<RigidBody> Bodies => m_Bodies;
        public NativeArray<RigidBody> DynamicBodies => m_Bodies.GetSubArray(0, m_NumDynamicBodies);
        public NativeArray<RigidBody> StaticBodies => m_Bodies.GetSubArray(m_NumDynamicBodies, m_NumStaticBodies);
        public NativeArray<MotionData> MotionDatas => m_MotionDatas;
        public NativeArray<MotionVelocity> MotionVelocities => m_MotionVelocities;

        /// <summary>
        /// A new CollisionWorld over the same bodies array is made on every access, where
        /// Unity.Physics keeps one CollisionWorld inside the world along with its broadphase tree.
        /// </summary>
        public CollisionWorld CollisionWorld => new CollisionWorld(m_Bodies, m_NumDynamicBodies);

        /// <summary>
        /// Sizes the world for the given counts. Storage is kept when the counts are unchanged;
        /// otherwise it is replaced and cleared.
        /// </summary>
        public void Reset(int numStaticBodies, int numDynamicBodies, int numJoints)
        {
            int numBodies = numStaticBodies + numDynamicBodies;
            if (!m_Bodies.IsCreated || m_Bodies.Length != numBodies)
            {
                if (m_Bodies.IsCreated) m_Bodies.Dispose();
                m_Bodies = new NativeArray<RigidBody>(numBodies, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            }
            if (!m_MotionDatas.IsCreated || m_MotionDatas.Length != numDynamicBodies)
            {
                if (m_MotionDatas.IsCreated) m_MotionDatas.Dispose();
                if (m_MotionVelocities.IsCreated) m_MotionVelocities.Dispose();
                m_MotionDatas = new NativeArray<MotionData>(numDynamicBodies, Allocator.Persistent, NativeArrayOptions.ClearMemory);
                m_MotionVelocities = new NativeArray<MotionVelocity>(numDynamicBodies, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            }
            m_NumStaticBodies = numStaticBodies;
            m_NumDynamicBodies = numDynamicBodies;
        }

        public void Dispose()
        {
            if (m_Bodies.IsCreated) m_Bodies.Dispose();
            if (m_MotionDatas.IsCreated) m_MotionDatas.Dispose();
            if (m_MotionVelocities.IsCreated) m_MotionVelocities.Dispose();
            m_Bodies = default;
            m_MotionDatas = default;
            m_MotionVelocities = default;
            m_NumDynamicBodies = m_NumStaticBodies = 0;
        }

        public bool CastRay<T>(RaycastInput input, ref T collector) where T : struct, ICollector<RaycastHit>
            => QueryEngine.CastRay(m_Bodies, input, ref collector);

        public bool CastCollider<T>(ColliderCastInput input, ref T collector) where T : struct, ICollector<ColliderCastHit>
            => QueryEngine.CastCollider(m_Bodies, input, ref collector);

        public bool CalculateDistance<T>(PointDistanceInput input, ref T collector) where T : struct, ICollector<DistanceHit>
            => QueryEngine.CalculateDistance(m_Bodies, input, ref collector);

        public bool CalculateDistance<T>(ColliderDistanceInput input, ref T collector) where T : struct, ICollector<DistanceHit>
            => QueryEngine.CalculateDistance(m_Bodies, input, ref collector);
    }
}

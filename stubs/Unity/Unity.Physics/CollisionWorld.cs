// Stand-in for CollisionWorld (com.unity.physics): a view of the world's bodies for queries; there is no broadphase to build, every query checks each body.
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct CollisionWorld
    {
        readonly NativeArray<RigidBody> m_Bodies;
        readonly int m_NumDynamicBodies;

        internal CollisionWorld(NativeArray<RigidBody> bodies, int numDynamicBodies)
        {
            m_Bodies = bodies;
            m_NumDynamicBodies = numDynamicBodies;
        }

        public NativeArray<RigidBody> Bodies => m_Bodies;
        public int NumBodies => m_Bodies.IsCreated ? m_Bodies.Length : 0;
        public int NumDynamicBodies => m_NumDynamicBodies;

        /// <summary>Nothing to build: the queries read the bodies directly.</summary>
        public JobHandle ScheduleBuildBroadphaseJobs(ref PhysicsWorld world, float timeStep, float3 gravity,
            NativeArray<int> buildStaticTree, JobHandle inputDeps) => inputDeps;

        public bool OverlapAabb(OverlapAabbInput input, ref NativeList<int> allHits)
            => QueryEngine.OverlapAabb(m_Bodies, input, ref allHits);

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

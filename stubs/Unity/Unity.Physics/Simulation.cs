// Stand-in for Simulation (com.unity.physics): a step moves each dynamic body by its velocity, after gravity, puts a body that has passed into a static body it collides with back out (its velocity into the surface taken away, the rest damped) and reports the body pairs that then touch.
using System.Collections.Generic;
using Unity.Jobs;
using Unity.Mathematics;

namespace Unity.Physics
{
    public class Simulation : ISimulation
    {
        readonly List<CollisionEvent> m_CollisionEvents = new List<CollisionEvent>();

        public JobHandle FinalSimulationJobHandle => default;
        public JobHandle FinalJobHandle => default;
        public IReadOnlyList<CollisionEvent> CollisionEvents => m_CollisionEvents;

        public void ScheduleStepJobs(SimulationStepInput input, SimulationCallbacks callbacksIn, JobHandle inputDeps, bool multiThreaded = true)
        {
            inputDeps.Complete();
            Step(input);
        }

        void Step(SimulationStepInput input)
        {
            m_CollisionEvents.Clear();
            var world = input.World;
            float dt = input.TimeStep;
            var bodies = world.Bodies;
            var motionDatas = world.MotionDatas;
            var motionVelocities = world.MotionVelocities;
            int numDynamic = world.NumDynamicBodies;

            var poses = new RigidTransform[bodies.Length];
            for (int i = 0; i < numDynamic; i++)
            {
                var mv = motionVelocities[i];
                var md = motionDatas[i];
                mv.LinearVelocity += input.Gravity * mv.GravityFactor * dt;
                md.WorldFromMotion.pos += mv.LinearVelocity * dt;
                float angularSpeed = math.length(mv.AngularVelocity);
                if (angularSpeed > 1e-9f)
                {
                    var turn = quaternion.AxisAngle(mv.AngularVelocity / angularSpeed, angularSpeed * dt);
                    md.WorldFromMotion.rot = math.normalize(math.mul(md.WorldFromMotion.rot, turn));
                }
                motionVelocities[i] = mv;
                motionDatas[i] = md;
                poses[i] = math.mul(md.WorldFromMotion, math.inverse(md.BodyFromMotion));
            }
            for (int i = numDynamic; i < bodies.Length; i++)
                poses[i] = bodies[i].WorldFromBody;

            var leavesA = new List<ConvexLeaf>();
            var leavesB = new List<ConvexLeaf>();
            SolveStaticContacts(world, poses, leavesA, leavesB);

            // Each dynamic body against every later body: the pairs touching after the move.
            for (int i = 0; i < numDynamic; i++)
            {
                QueryEngine.BodyLeavesAt(bodies[i], poses[i], leavesA);
                if (leavesA.Count == 0) continue;
                for (int j = i + 1; j < bodies.Length; j++)
                {
                    QueryEngine.BodyLeavesAt(bodies[j], poses[j], leavesB);
                    if (leavesB.Count == 0) continue;
                    if (QueryEngine.TouchRaisingEvents(leavesA, leavesB))
                    {
                        m_CollisionEvents.Add(new CollisionEvent
                        {
                            BodyIndexA = i,
                            BodyIndexB = j,
                            ExtIdA = bodies[i].ExtId,
                            ExtIdB = bodies[j].ExtId
                        });
                    }
                }
            }
        }

        /// <summary>The share of its velocity a body keeps for each step it is in contact.</summary>
        const float ContactDamping = 0.8f;

        /// <summary>
        /// A dynamic body with mass that has passed into a static body of a layer it collides with is moved back out
        /// along the contact normal, the velocity into the surface taken away and the rest damped. No restitution,
        /// no friction cone, no turn from the contact: a body keeps the pose it lands in.
        /// </summary>
        static void SolveStaticContacts(PhysicsWorld world, RigidTransform[] poses, List<ConvexLeaf> leavesA, List<ConvexLeaf> leavesB)
        {
            var bodies = world.Bodies;
            var motionDatas = world.MotionDatas;
            var motionVelocities = world.MotionVelocities;
            int numDynamic = world.NumDynamicBodies;

            List<ConvexLeaf> staticLeaves = null;
            var staticBounds = new List<Aabb>();
            for (int i = 0; i < numDynamic; i++)
            {
                var mv = motionVelocities[i];
                if (mv.InverseMass == 0) continue;
                if (staticLeaves == null)
                {
                    staticLeaves = new List<ConvexLeaf>();
                    for (int j = numDynamic; j < bodies.Length; j++)
                    {
                        QueryEngine.BodyLeavesAt(bodies[j], poses[j], leavesB);
                        staticLeaves.AddRange(leavesB);
                    }
                    foreach (var leaf in staticLeaves) staticBounds.Add(leaf.Bounds());
                }
                var md = motionDatas[i];
                bool touched = false;
                QueryEngine.BodyLeavesAt(bodies[i], poses[i], leavesA);
                for (int a = 0; a < leavesA.Count; a++)
                for (int b = 0; b < staticLeaves.Count; b++)
                {
                    if (!CollisionFilter.IsCollisionEnabled(leavesA[a].Filter, staticLeaves[b].Filter)) continue;
                    if (!leavesA[a].Bounds().Overlaps(staticBounds[b])) continue;
                    var contact = Gjk.Distance(leavesA[a], staticLeaves[b]);
                    if (contact.Distance >= 0) continue;
                    // The normal points from the static body to the dynamic one.
                    md.WorldFromMotion.pos -= contact.Normal * contact.Distance;
                    mv.LinearVelocity -= contact.Normal * math.min(0, math.dot(mv.LinearVelocity, contact.Normal));
                    poses[i] = math.mul(md.WorldFromMotion, math.inverse(md.BodyFromMotion));
                    QueryEngine.BodyLeavesAt(bodies[i], poses[i], leavesA);
                    touched = true;
                }
                if (!touched) continue;
                mv.LinearVelocity *= ContactDamping;
                mv.AngularVelocity *= ContactDamping;
                motionVelocities[i] = mv;
                motionDatas[i] = md;
            }
        }

        public void Dispose()
        {
            m_CollisionEvents.Clear();
        }
    }
}

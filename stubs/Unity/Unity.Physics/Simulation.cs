// Stand-in for Simulation (com.unity.physics): a step moves each dynamic body by its velocity, after gravity, and reports the body pairs that then touch; no contacts are solved, no damping or friction applied.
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

            // Each dynamic body against every later body: the pairs touching after the move.
            var leavesA = new List<ConvexLeaf>();
            var leavesB = new List<ConvexLeaf>();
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

        public void Dispose()
        {
            m_CollisionEvents.Clear();
        }
    }
}

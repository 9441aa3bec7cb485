using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Mathematics;
using Unity.Physics;

public partial class BouncePhysics : SimpleSingletonBehaviour<BouncePhysics>
{
    private partial struct FixedUpdateJob
    {
        /// <summary>
        /// Runs the body's fixed update function, if it registered one, and applies what it asked
        /// for, then drives a pending scripted move and holds the angular speed to its limit.
        /// </summary>
        public unsafe void Execute(int i)
        {
            // The motion arrays hold the owner's bodies first; this body's state is indexed locally.
            int index = _start + i;
            ref DynamicBodyState dynState = ref _dynamicState.ElementRef(i);
            ref RigidBody body = ref _bodies.ElementRef(index);
            ref MotionVelocity mv = ref _motionVelocities.ElementRef(index);
            ref MotionData md = ref _motionDatas.ElementRef(index);

            bool moveWasSet = dynState.MovePositionSet;

            if (dynState.UpdateFunc != null)
            {
                var state = new FixedUpdateState
                {
                    Position = body.WorldFromBody.pos,
                    Rotation = body.WorldFromBody.rot,
                    LinearVelocity = mv.LinearVelocity,
                    AngularVelocity = mv.AngularVelocity,
                    GravityFactor = mv.GravityFactor,
                    PrivateDataPtr = dynState.DataPtr,
                };
                ((delegate* unmanaged[Cdecl]<FixedUpdateState*, void>)dynState.UpdateFunc)(&state);

                // The pose the function leaves is carried into the motion frame that the step moves.
                var worldFromBody = new RigidTransform(state.Rotation, state.Position);
                body.WorldFromBody = worldFromBody;
                md.WorldFromMotion = math.mul(worldFromBody, md.BodyFromMotion);
                mv.LinearVelocity = state.LinearVelocity;
                mv.AngularVelocity = state.AngularVelocity;
                mv.GravityFactor = state.GravityFactor;

                if ((state.ModifyFlags & FixedUpdateState.MOVE_POSITION_MASK) != 0)
                {
                    dynState.MovePositionTarget = state.MovePositionTarget;
                    dynState.MovePositionSet = true;
                }
            }

            if (dynState.MovePositionSet)
            {
                // The body's own damping and velocity are saved once, before the first override of
                // the frame, so the read-back restores them and not the override.
                if (_step == 0 || !moveWasSet)
                {
                    CacheForMovePosition(ref dynState, ref mv, ref md);
                }
                ApplyMovePosition(ref dynState, ref body, ref mv, ref md, _invDeltaTime);
            }

            // A limit of zero means none was set.
            if (dynState.MaxAngularVelocity > 0)
            {
                float angularSpeed = math.length(mv.AngularVelocity);
                if (angularSpeed > dynState.MaxAngularVelocity)
                {
                    mv.AngularVelocity *= dynState.MaxAngularVelocity / angularSpeed;
                }
            }
        }
    }
}

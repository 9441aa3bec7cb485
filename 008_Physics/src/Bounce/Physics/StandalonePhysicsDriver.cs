/*
 * Drives the BouncePhysics simulation from this behaviour's own Update. It registers itself as
 * owner on setup and unregisters on destroy. Each frame it prepares, runs the step to completion
 * and then dispatches events.
 */
using Bounce.Singletons;
using Unity.Jobs;
using Unity.Physics;

namespace Bounce.Physics
{
   public class StandalonePhysicsDriver : SimpleSingletonBehaviour<StandalonePhysicsDriver>
   {
      protected override void OnInstanceSetup()
      {
         BouncePhysics.RegisterAsOwner(this);
      }

      protected override void OnInstanceDestroy()
      {
         BouncePhysics.UnregisterOwner(this);
      }

      private void Update()
      {
         // If preparation fails, the frame is skipped entirely, so neither simulation nor dispatch
         // runs.
         if (!BouncePhysics.TryPrepForSimulate(this, 0, 0, out _, out _, out _, out _, out bool hasChanged, out BouncePhysics.SimulateHandle handle))
            return;

         // Complete blocks until the simulation job finishes, so the event dispatch that follows
         // sees finished results.
         BouncePhysics.Simulate(false, default, ref handle).Complete();
         BouncePhysics.PostPhysicsEventDispatch(this);
      }
   }
}

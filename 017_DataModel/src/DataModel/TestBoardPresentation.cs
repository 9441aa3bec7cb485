/*
 * Implements board and zone presentation with no rendering or physics work. The board owns a real
 * ShaderStateManager, created in its constructor and released in Dispose, and its other members do
 * nothing. Each zone presentation it spawns reports that it has presented and needs no rebuild,
 * returns default job handles from every scheduling method, and reports zero rigid bodies.
 * SupportsPhysics is false and ShouldUpdateRealtimeElements always returns false.
 */
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Jobs;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Rendering;

namespace DataModel
{
    public class TestBoardPresentation : IBoardPresentation
    {
        public ShaderStateManager ShaderStateManager { get; }
        public bool SupportsPhysics => false;

        public TestBoardPresentation()
        {
            // This manager is the only resource the board owns, and Dispose releases it.
            ShaderStateManager = new ShaderStateManager();
            
        }

        public IZonePresentation SpawnPresentation(IPresentationOwner owner)
        {
            // The owner argument is ignored, and each call returns a new presentation.
            return new TestPresentation();
        }
        
        public PresentUpdateResult Update()
        {
            // Always reports Success without doing any work.
            return PresentUpdateResult.Success;
        }
        
        public void SpawnCopied(Copied copied)
        {
        }

        public void Dispose()
        {
            ShaderStateManager.Dispose();
        }

        public void RequestUpdates(IZonePresentation presentation)
        {
        }

        /// <summary>
        /// Returns false for every code, so no realtime elements are ever flagged for update.
        /// </summary>
        public bool ShouldUpdateRealtimeElements(ulong code) => false;

        public void NotifyOfZoneHavingPresented(IZonePresentation zonePresentation)
        {
        }
    }

    public class TestPresentation : IZonePresentation
    {
        public IPresentationOwner Owner { get; }

        public bool NeedsRebuild => false;

        public bool HasPresented => true;

        public void SetDirty()
        {
        }

        public JobHandle MaterializePass1(float time, ShaderStateManager ssm, JobHandle dependsOn)
        {
            // A default JobHandle has no scheduled work, so callers can combine it with other
            // handles or complete it at once.
            return default;
        }

        public JobHandle MaterializePass2(ShaderStateManager ssm, JobHandle dependsOn)
        {
            return default;
        }
        
        public void PostMaterialize()
        {
        }

        public (JobHandle DependsOn, bool HasCreatures) BatchDynamicPass1(JobHandle dependsOn, ShaderStateManager ssm, Spaghet.Runtime.StateMachineManager smm)
        {
            // Pairs a default handle with no creatures.
            return (default, false);
        }

        public void BatchDynamicPass2(JobHandle dependsOn, Spaghet.Runtime.StateMachineManager smm)
        {
        }
        
        public void GetRigidBodyCounts(out int staticRigidBodyCount, out int dynamicRigidBodyCount)
        {
            // Both counts are zero, which matches SupportsPhysics being false.
            dynamicRigidBodyCount = staticRigidBodyCount = 0;
        }

        public JobHandle WriteStaticRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
        {
            return default;
        }

        public JobHandle WriteDynamicRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
        {
            return default;
        }

        public JobHandle WriteMotionData(NativeSlice<MotionData> motionData, NativeSlice<MotionVelocity> motionVelocities, int offset, JobHandle dependsOn)
        {
            return default;
        }

        public void HandleMissingPlaceables()
        {
        }

        public void Dispose()
        {
        }

        public JobHandle OnHideVolumesUpdated(ShaderStateManager ssm, JobHandle jobHandle)
        {
            return default;
        }
        
        public bool Update()
        {
            // Always reports true without doing any work.
            return true;
        }
        
        public PushIntoCommandBufferJobHandle PushSelectedRenderersIntoCommandBuffer<T>(ShaderStateManager ssm, PerFrameBatchArraysPool tempBatchArraysPool, Bounds filterBounds, T visitor, CommandBuffer cmdBuffer, UnityEngine.Material mat) where T : unmanaged, SubAssetRendererVisitor
        {
            // Nothing is recorded into cmdBuffer; the returned handle is the default value.
            return default;
        }

        public JobHandle PresentFogOfWarMask(NativeArray<ushort> fogOfWarMask, JobHandle dependsOn)
        {
            // The fog of war mask is not read, and the returned default handle has no scheduled
            // work.
            return default;
        }
    }
}

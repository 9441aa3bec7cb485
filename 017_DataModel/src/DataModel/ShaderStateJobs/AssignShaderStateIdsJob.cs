/*
 * Jobs that manage per-placeable shader state ids. Two jobs hand ids to placeables in layouts
 * through ShaderStateManager.AcquireAndAssignShaderStateIds, using a shared head counter, a stack
 * of freed ids and a temporary list. One parallel job returns ids to that stack, and another
 * writes a new ShaderState into the slots of placeables that fall inside a box. Freed ids pushed
 * by the return job are the holes that the assign jobs later pop.
 */
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

namespace DataModel.ShaderStateJobs
{
    /// <summary>
    /// Makes two passes, active layouts first and then inactive ones. The value returned by the
    /// first pass becomes the start of the second, and both passes share the same head, holes and
    /// temporary list.
    /// </summary>
    [BurstCompile]
    public struct AssignShaderStateIdsJob<T> : IJob where T: IShaderStateGenerator
    {
        [NativeDisableContainerSafetyRestriction]
        public NativeArray<ShaderState> LocalShaderState;
        public NativeSharedInt StateHead;
        public NativeFixedStack<int>.ParallelPopper Holes;
        public NativeArray<Placeable> AssetData;
        public NativeArray<PlaceableLayout> ActiveLayouts;
        public NativeArray<PlaceableLayout> InactiveLayouts;
        public ShaderState DefaultState;
        public T StateGenerator;
        public NativeList<int> PoppedIdsTmp;

        public void Execute()
        {
            var startId = ShaderStateManager.AcquireAndAssignShaderStateIds(0,
                ActiveLayouts, LocalShaderState, StateHead, Holes, PoppedIdsTmp, AssetData, DefaultState, ref StateGenerator);
            
            ShaderStateManager.AcquireAndAssignShaderStateIds(startId,
                InactiveLayouts, LocalShaderState, StateHead, Holes, PoppedIdsTmp, AssetData, DefaultState, ref StateGenerator);
        }
    }

    /// <summary>
    /// Does the same work for active layouts only, starting from 0, and carries no BurstCompile
    /// attribute.
    /// </summary>
    public struct AssignShaderStateIdsJob2<T> : IJob where T: IShaderStateGenerator
    {
        [NativeDisableContainerSafetyRestriction]
        public NativeArray<ShaderState> LocalShaderState;
        public NativeSharedInt StateHead;
        public NativeFixedStack<int>.ParallelPopper Holes;
        public NativeArray<Placeable> AssetData;
        public NativeArray<PlaceableLayout> ActiveLayouts;
        public ShaderState DefaultState;
        public T StateGenerator;
        public NativeList<int> PoppedIdsTmp;

        public void Execute()
        {
            ShaderStateManager.AcquireAndAssignShaderStateIds(0,
                ActiveLayouts, LocalShaderState, StateHead, Holes, PoppedIdsTmp, AssetData, DefaultState, ref StateGenerator);
        }
    }
    
    /** Should push the shader state index of the i'th Placeable into the free list (if it's valid) */
    [BurstCompile]
    public struct ReturnShaderStateIdsJob : IJobParallelFor
    {
        public NativeFixedStack<int>.ParallelPusher Holes;
        public NativeArray<Placeable> AssetData;
        public void Execute(int index)
        {
            ref var p = ref AssetData.ElementRef(index);
            var id = p.ShaderStateId;
            // Ids 0 and 1 are never pushed as holes, yet every placeable ends with id 0 whether or
            // not its id was pushed.
            if (id > 1)
                Holes.Push(id);
            p.ShaderStateId = 0;
        }
    }

    [BurstCompile]
    struct SetShaderStateInBoundsJob : IJobParallelFor
    {
        public NativeArray<Placeable> AssetData;
        public ShaderState NewState;
        public Bounds Bounds;
        
        [NativeDisableContainerSafetyRestriction] // If we have multiple batches, each sets different elements
        public NativeArray<ShaderState> LocalShaderState;
        public void Execute(int index)
        {
            var p = AssetData.ElementReadOnlyRef(index);
            // Only placeables whose SelectionBounds intersect the box change state; all others
            // keep their current slot contents.
            if (Bounds.Intersects(p.SelectionBounds))
            {
                var id = p.ShaderStateId;
                if (id >= 1) // FreeSlot with Id zero will always be the default state / material array 0
                {
                    LocalShaderState[id] = NewState;
                }
            }
        }
    }
}

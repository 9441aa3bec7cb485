/*
 * Manages a pool of shader state slots shared by CPU and GPU: a persistent native array of
 * ShaderState is mirrored into a global compute buffer. Slot ids are handed out from a stack of
 * freed ids first, and then by advancing a shared head counter. Placeables get ids in bulk through
 * the static Burst-compiled acquire routines, called directly or from scheduled jobs, and give
 * them back through the return methods, which push ids onto the free stack and clear the
 * placeable's id. Sync has to run after state writes for the GPU copy to see them, and
 * ShaderStateRef pairs an id with a raw pointer into the local array so a slot can be read or
 * edited in place.
 */
using System;
using UnityEngine;
using System.Linq;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel
{
	public struct Selection
	{
		public readonly Bounds Bounds;
		public readonly HistoryIds PointInTime;

		public Selection(Bounds bounds, HistoryIds pointInTime)
		{
			Bounds = bounds;
			PointInTime = pointInTime;
		}
	}
	
	public struct LinkedSelection
	{
		public readonly Selection Selection;
		public readonly Client Client;

		public LinkedSelection(Client client, Bounds bounds, HistoryIds pointInTime)
		{
			Selection = new Selection(bounds, pointInTime);
			Client = client;
		}
	}

	/// <summary>
	/// The head counter starts at 1, so slot 0 is never handed out by it and stays the cleared
	/// default state that unset shaders read.
	/// </summary>
	public class ShaderStateManager
	{
		/// <summary>
		/// Capacity of both the local array and the GPU buffer; acquisition throws once the head
		/// would pass it.
		/// </summary>
		public const int MAX_ELEMENT_COUNT = 1024 * 1024;

		public const int SMALLEST_VALID_SHADER_STATE_ID = 1;
		public const byte UNSET_SHADER_STATE_ID = 0;

		private NativeArray<ShaderState> _localShaderState; // All shaders seeking an unset value must be using ShaderState id 0.
		private readonly ComputeBuffer _gpuShaderState;

		/// <summary>
		/// Next never-used slot id; it only grows, since freed ids go to _holes rather than
		/// lowering it.
		/// </summary>
		private NativeSharedInt _stateHead;
		/// <summary>
		/// Ids given back by ReturnShaderStateIds and ReturnShaderStateRef, which are reused before
		/// the head is advanced.
		/// </summary>
		private NativeFixedStack<int> _holes;

		public unsafe ShaderStateManager()
		{
			// Starting at 1 keeps id 0 out of circulation as the unset state.
			_stateHead = new NativeSharedInt(1, Allocator.Persistent);
			_holes = new NativeFixedStack<int>(MAX_ELEMENT_COUNT, Allocator.Persistent, NativeArrayOptions.ClearMemory);

			_localShaderState = new NativeArray<ShaderState>(MAX_ELEMENT_COUNT, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			_gpuShaderState = new ComputeBuffer(1024 * 1024, sizeof(ShaderState)); // Allocate largest amount possible so it can be updated without worrying about resizing things.

			// Shaders read the buffer through this global name, so it is bound once here and the
			// buffer is never reallocated.
			Shader.SetGlobalBuffer("_TS_ShaderStateBuffer", _gpuShaderState);
		}

		/// <summary>
		/// Any ShaderStateRef taken earlier points into freed memory once this has run.
		/// </summary>
		public void Dispose()
		{
			_localShaderState.Dispose();
			_gpuShaderState.Release();
			_holes.Dispose();
			_stateHead.Dispose();
		}

		public void Sync()
		{
			// Uploads only the prefix that can hold issued ids, the head plus one, clamped to the
			// array length; with head 10, slots 0 to 10 are copied.
			var len = math.min(_stateHead.Value + 1, _localShaderState.Length);
			_gpuShaderState.SetData(_localShaderState, 0, 0, len);
		}

		public unsafe ShaderStateRef GetStateRefForId(int shaderStateId)
		{
			return new ShaderStateRef(shaderStateId, GetUnsafePointerToShaderState(shaderStateId));
		}

		/// <summary>
		/// The returned containers alias this manager's storage, so a caller can run the static
		/// acquire routines on the live pool.
		/// </summary>
		public void GetIdInternals(out NativeArray<ShaderState> localShaderState, out NativeSharedInt stateHead,
			out NativeFixedStack<int> holes)
		{
			localShaderState = _localShaderState;
			stateHead = _stateHead;
			holes = _holes;
		}

		public void GetGpuStateInternals(out ComputeBuffer shaderStateBuffer)
		{
			shaderStateBuffer = _gpuShaderState;
		}

		/// <summary>
		/// Assigns ids to every asset covered by layouts, starting at asset 0; when the generator
		/// is not created the default ShaderState is written instead.
		/// </summary>
		public void AssignShaderStateIds<T>(NativeList<int> poppedIdsTmp, NativeArray<Placeable> assetData, NativeArray<PlaceableLayout> layouts,
			ref T stateGenerator) where T : unmanaged, IShaderStateGenerator
		{
			var holesPopper = _holes.GetParallelPopper();
			AcquireAndAssignShaderStateIds(0, layouts, _localShaderState, _stateHead, holesPopper, poppedIdsTmp, assetData, default, ref stateGenerator);
			holesPopper.Dispose();
		}

		/// <summary>
		/// The popper and the temporary id list are disposed after the job through chained handles,
		/// so the returned handle has to be completed or depended on before the containers or
		/// inputs are touched again.
		/// </summary>
		public JobHandle AssignShaderStateIdsAsJob(NativeArray<Placeable> assetData, NativeArray<PlaceableLayout> activeLayouts, NativeArray<PlaceableLayout> inactiveLayouts, float time, JobHandle dependsOn = default)
		{
			var poppedIdsTmp = new NativeList<int>(Allocator.TempJob);
			var holesPopper = _holes.GetParallelPopper();
			var job = new ShaderStateJobs.AssignShaderStateIdsJob<ShaderState.StateGen>
			{
				LocalShaderState = _localShaderState,
				StateHead = _stateHead,
				Holes = holesPopper,
				AssetData = assetData,
				ActiveLayouts = activeLayouts,
				InactiveLayouts = inactiveLayouts,
				StateGenerator = new ShaderState.StateGen (time),
				PoppedIdsTmp = poppedIdsTmp
			}.Schedule(dependsOn);
			         
			job = holesPopper.Dispose (job);
			job = poppedIdsTmp.Dispose (job);
			return job;
		}
		/// <summary>
		/// Same as the overload above but without inactive layouts, using the second job type.
		/// </summary>
		public JobHandle AssignShaderStateIdsAsJob(NativeArray<Placeable> assetData, NativeArray<PlaceableLayout> activeLayouts, float time, JobHandle dependsOn = default)
		{
			var poppedIdsTmp = new NativeList<int>(Allocator.TempJob);
			var holesPopper = _holes.GetParallelPopper();
			var job = new ShaderStateJobs.AssignShaderStateIdsJob2<ShaderState.StateGen>
			{
				LocalShaderState = _localShaderState,
				StateHead = _stateHead,
				Holes = holesPopper,
				AssetData = assetData,
				ActiveLayouts = activeLayouts,
				StateGenerator = new ShaderState.StateGen (time),
				PoppedIdsTmp = poppedIdsTmp
			}.Schedule(dependsOn);
			         
			job = holesPopper.Dispose (job);
			job = poppedIdsTmp.Dispose (job);
			return job;
		}

		/// <summary>
		/// Ids of 1 or lower are not pushed onto the free stack, but every asset's id is reset to
		/// unset either way.
		/// </summary>
		public void ReturnShaderStateIds(NativeArray<Placeable> assetData)
		{
			using var holesPusher = _holes.GetParallelPusher();
			for (var i = 0; i < assetData.Length; i++)
			{
				ref var asset = ref assetData.ElementRef(i);
				var stateId = asset.ShaderStateId;
				if (stateId > SMALLEST_VALID_SHADER_STATE_ID)
					holesPusher.Push(stateId);

				asset.ShaderStateId = UNSET_SHADER_STATE_ID;
			}
		}

		/// <summary>
		/// Parallel form of the method above in batches of 64 assets; the pusher is disposed only
		/// after the job finishes.
		/// </summary>
		public JobHandle ReturnShaderStateIdsAsJob(NativeArray<Placeable> assetData, JobHandle dependsOn = default)
		{
			var holesPusher = _holes.GetParallelPusher();
			var job = new ShaderStateJobs.ReturnShaderStateIdsJob
			{
				Holes = holesPusher,
				AssetData = assetData,
			};

			var jobHandle = job.Schedule(assetData.Length, 64, dependsOn);

			return holesPusher.Dispose(jobHandle);
		}

		private unsafe ShaderState* GetUnsafePointerToShaderState(int index)
		{
			return _localShaderState.UnsafeElementPtr(index);
		}

		/// <summary>
		/// Returns a copy of the slot, so writes to the result do not reach the array.
		/// </summary>
		public ShaderState GetShaderStateForId(int id) => _localShaderState[id];

		/// <summary>
		/// Takes a freed id if one exists, otherwise the current head value, since Increment
		/// returns the new head; the slot is then overwritten so a reused id never carries stale
		/// state.
		/// </summary>
		public int AcquireAndAssignShaderStateRef(ShaderState defaultState)
		{
			if (!_holes.TryPop(out var id))
			{
				id = _stateHead.Increment() - 1;
			}

			// We cannot return uninitialized memory here.
			_localShaderState[id] = defaultState;
			
			return id;
		}

		/// <summary>
		/// Only pushes the id back; the slot keeps its contents until it is reused.
		/// </summary>
		public void ReturnShaderStateRef(ShaderStateRef defaultState)
		{
			_holes.Push(defaultState.Id);
		}

		/// <summary>
		/// Fills destination with freed ids first and then with a fresh contiguous range from the
		/// head, generating a state for each slot. For example, 5 wanted with 2 holes: the hole ids
		/// go to destination[0] and [1], then Add(3) moves the head from 10 to 13 and ids 10, 11
		/// and 12 fill destination[2] to [4].
		/// </summary>
		[Unity.Burst.BurstCompile]
		public static void AcquireShaderStateIds<T>(
			NativeArray<ShaderState> localShaderState,
			NativeSharedInt stateHead,
			NativeFixedStack<int>.ParallelPopper holes,
			NativeArray<int> destination,
			T stateGenerator) where T : unmanaged, IShaderStateGenerator
		{
			var remaining = destination.Length;

			// Despite its name, this is the write position in destination.
			var prevStateHead = 0;
			holes.PopUpToN(remaining, destination, 0, out var popped);
			for (var i = 0; i < popped; i++)
			{
				var shaderStateId = destination[i];
				localShaderState[shaderStateId] = stateGenerator.Gen(shaderStateId);
			}

			prevStateHead += popped;
			remaining -= popped;

			if (remaining > 0)
			{
				// Add returns the new head, so the fresh range runs from acquired minus remaining
				// up to acquired.
				var acquired = stateHead.Add(remaining);
				if (acquired > MAX_ELEMENT_COUNT)
				{
					throw new System.Exception("Out of shader state slots :(");
				}

				for (var stateHeadVal = acquired - remaining; stateHeadVal < acquired; stateHeadVal++)
				{
					localShaderState[stateHeadVal] = stateGenerator.Gen(stateHeadVal);
					destination[prevStateHead] = stateHeadVal;
					prevStateHead++;
				}
			}
		}

		/// <summary>
		/// Gives each asset covered by layouts an id, starting at assetStartIndex, and returns the
		/// index after the last asset assigned. The total is the sum of layout AssetCounts; holes
		/// are used first, then a fresh range. For example, head 10, counts 3 and 5, and 2 holes:
		/// the first two assets get the hole ids, then Add(6) moves the head to 16 and the other
		/// six get 10 to 15.
		/// </summary>
		[Unity.Burst.BurstCompile]
		public static int AcquireAndAssignShaderStateIds<T>(int assetStartIndex, NativeArray<PlaceableLayout> layouts,
			NativeArray<ShaderState> localShaderState, NativeSharedInt stateHead, NativeFixedStack<int>.ParallelPopper holes,
			NativeList<int> poppedIdsTmp, NativeArray<Placeable> assetData, ShaderState defaultState, ref T stateGenerator)
			where T : IShaderStateGenerator
		{
			var shaderStateCount = 0;
			for (var i = 0; i < layouts.Length; i++)
			{
				shaderStateCount += layouts[i].AssetCount;
			}

			int assetIndex = assetStartIndex;
			int layoutIndex = -1;
			int layoutAssetsRemaining = 0;

			// Moves to the next layout with a nonzero AssetCount and resets the per-layout
			// countdown; it is only called while ids remain to assign.
			void NextLayout()
			{
				// Layouts with no assets don't go into their respective state arrays, so avoid those ones by looping.
				layoutIndex++;
				while (layouts[layoutIndex].AssetCount == 0)
				{
					layoutIndex++;
				}

				layoutAssetsRemaining = layouts[layoutIndex].AssetCount;
			}

			// Sized to the full count, although the pop fills only the first freed entries.
			poppedIdsTmp.ResizeUninitialized(shaderStateCount);

			holes.PopUpToN(shaderStateCount, poppedIdsTmp, 0, out var freed);
			// Without a created generator, every reused slot gets defaultState instead.
			if (stateGenerator.IsCreated)
			{
				for (var i = 0; i < freed; i++)
				{
					// Reused slots are generated with their own id, as fresh slots are.
					localShaderState[poppedIdsTmp[i]] = stateGenerator.Gen(poppedIdsTmp[i]);
				}
			}
			else
			{
				for (var i = 0; i < freed; i++)
				{
					localShaderState[poppedIdsTmp[i]] = defaultState;
				}
			}

			var poppedIdsTmpIndex = 0;
			while (poppedIdsTmpIndex < freed)
			{
				if (layoutAssetsRemaining == 0)
					NextLayout();

				assetData.ElementRef(assetIndex).ShaderStateId = poppedIdsTmp[poppedIdsTmpIndex];
				assetIndex++;
				poppedIdsTmpIndex++;
				layoutAssetsRemaining--;
			}

			shaderStateCount -= freed;
			if (shaderStateCount > 0)
			{
				var acquired = stateHead.Add(shaderStateCount);
				if (acquired > MAX_ELEMENT_COUNT)
				{
					throw new System.Exception("Out of shader state slots :(");
				}

				// Add returns the new head, so alloc is the first fresh id.
				var alloc = acquired - shaderStateCount;
				for (var i = alloc; i < acquired; i++)
				{
					if (layoutAssetsRemaining == 0)
						NextLayout();

					assetData.ElementRef(assetIndex).ShaderStateId = i;
					assetIndex++;
					layoutAssetsRemaining--;
				}

				if (stateGenerator.IsCreated)
				{
					for (var i = alloc; i < acquired; i++)
					{
						localShaderState[i] = stateGenerator.Gen(i);
					}
				}
				else
				{
					// Covers alloc up to alloc plus shaderStateCount, the same range as the
					// generator branch.
					localShaderState.Fill(defaultState, alloc, shaderStateCount);
				}
			}

			return assetIndex;
		}
	}

	/// <summary>
	/// Holds a raw pointer into the manager's local array, so nothing checks whether that array is
	/// still alive when it is read.
	/// </summary>
	public readonly struct ShaderStateRef
	{
		public readonly int Id;
		private readonly unsafe ShaderState* _ptr;

		public unsafe bool IsValid => _ptr != null;

		public unsafe ShaderState State
		{
			get
			{
				if (IsValid)
					return *_ptr;

				// A ref with a null pointer reads as a default state instead of failing.
				return new ShaderState();
			}
		}

		internal unsafe ShaderStateRef(int id, ShaderState* ptr)
		{
			Id = id;
			_ptr = ptr;
		}

		public void ApplyToMaterialPropertyBlock(MaterialPropertyBlock mpb)
		{
			mpb.SetInt("_TS_ShaderStateId", Id);
		}

		public static void ApplyUnsetIdToMaterialPropertyBlock(MaterialPropertyBlock mpb)
		{
			// Index 0 is the unset shader state.
			mpb.SetInt("_TS_ShaderStateId", 0);
		}

		/// <summary>
		/// Unlike State, this returns a reference, so writes land directly in the local array and
		/// reach the GPU only after Sync.
		/// </summary>
		public unsafe ref ShaderState RefToState()
		{
			if (!IsValid)
				throw new Exception("Cannot get ShaderState2 ref from ShaderStateRef which is not 'valid'");

			return ref UnsafeUtility.AsRef<ShaderState>(_ptr);
		}
	}
}

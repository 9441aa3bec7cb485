/*
 * Declares the result codes, message kinds and interfaces shared by the board data model and its
 * presentation, physics, networking and serialization code. The enums are plain status values, and
 * some add alias names that share the value of an earlier member. The interfaces are contracts
 * only. Presentation and asset-set methods schedule Unity jobs, take a dependsOn handle and return
 * a JobHandle that callers chain. Asset sets write survey, collider, batch and light data into
 * native containers that the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BrSerialize;
using Spaghet.Runtime;
using Unity.Burst;
using Unity.Burst.CompilerServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace DataModel
{
	/// <summary>
	/// TooRecent is an alias of NewerVersionError, both 1, so the two names compare equal.
	/// </summary>
	public enum PersistDeserializeResult : int
	{
		Success,
		NewerVersionError,
		TooRecent = NewerVersionError,
	}

	/// <summary>
	/// Aliases share values: OutOfOrderCommit equals OutOfOrderCommitA (1) and ConsistencyBreak
	/// equals OutOfOrderCommitB (2).
	/// </summary>
	public enum BoardUpdateResult
	{
		Success,
		OutOfOrderCommitA,
		OutOfOrderCommitB,
		UnhandledException,
		OutOfOrderCommit = OutOfOrderCommitA,
		ConsistencyBreak = OutOfOrderCommitB,
	}

	public enum PushStringToTsClipboardResult
	{
		Success,
		TooLarge,
		Failure
	}

	/// <summary>
	/// The fields are readonly and no constructor is declared, so new PlaceableCopyDataV1() yields
	/// zeroed bounds and rotation 0.
	/// </summary>
	public readonly struct PlaceableCopyDataV1
	{
		public readonly Bounds SelectionBounds;

		public readonly byte Rotation;
	}

	public enum SyncDeserializeResult
	{
		Success,
		OlderVersionError,
		NewerVersionError,
		// What each asks of the player: data from an older game, or from a newer one.
		NeedOlderGameVersion = OlderVersionError,
		NeedNewerGameVersion = NewerVersionError,
	}

	/// <summary>
	/// Stored as a byte. The first group runs from 0 to 7. ScriptState is pinned at 128, so the
	/// members after it run from 129 (PasteDataPart) to 136 (AddFog). ExternalOp takes 255.
	/// </summary>
	public enum PayloadKind : byte
	{
		AddAsset,
		AddAssets,
		DeleteAssetsInSelection,
		Copy,
		PasteCopied,
		Undo,
		Redo,
		DeleteSingleAsset,
		ScriptState = 128,
		PasteDataPart,
		RemoveHideVolume,
		SetHideVolumeState,
		SetAtmosphereBlock,
		SetTextBlock,
		SetCinematicBlock,
		RemoveGmBlock,
		AddFog,
		ExternalOp = byte.MaxValue
	}

	public enum PresentUpdateResult { Success, SomeFailed }

	public enum ApplyResult
	{
		Ok,
		RemoveOp,
		AreaNotLoaded
	}

	/// <summary>
	/// Spawns one IZonePresentation per owner. ShouldUpdateRealtimeElements takes a ulong code, the
	/// same type as IPresentationOwner.Code.
	/// </summary>
	public interface IBoardPresentation : IDisposable
	{
		ShaderStateManager ShaderStateManager { get; }

		bool SupportsPhysics { get; }

		IZonePresentation SpawnPresentation(IPresentationOwner owner);
		PresentUpdateResult Update();
		void SpawnCopied(Copied copied);
		void RequestUpdates(IZonePresentation presentation);
		bool ShouldUpdateRealtimeElements(ulong code);
		void NotifyOfZoneHavingPresented(IZonePresentation zonePresentation);
	}

	public interface IShaderStateGenerator
	{
		bool IsCreated { get; }

		ShaderState Gen(int seed);
	}

	/// <summary>
	/// The rigid-body and motion writers take a slice plus an offset, so several zones can write
	/// into one shared slice, each from its own starting position.
	/// </summary>
	public interface IZonePresentation : IDisposable
	{
		IPresentationOwner Owner { get; }

		bool NeedsRebuild { get; }

		bool HasPresented { get; }

		void SetDirty();

		JobHandle MaterializePass1(float time, ShaderStateManager ssm, JobHandle dependsOn);

		JobHandle MaterializePass2(ShaderStateManager ssm, JobHandle dependsOn);

		void PostMaterialize();

		void GetRigidBodyCounts(out int staticRigidBodyCount, out int dynamicRigidBodyCount);

		JobHandle WriteStaticRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn);

		/// <summary>
		/// Writes out the rigid bodies for the dynamic components.
		/// </summary>
		JobHandle WriteDynamicRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn);

		/// <summary>
		/// Writes out the velocity information for the dynamic components.
		/// </summary>
		JobHandle WriteMotionData(NativeSlice<MotionData> motionData, NativeSlice<MotionVelocity> motionVelocities, int offset, JobHandle dependsOn);

		(JobHandle DependsOn, bool HasCreatures) BatchDynamicPass1(JobHandle dependsOn, ShaderStateManager ssm, StateMachineManager smm);

		/// <summary>
		/// Unlike Pass1, which returns a handle and a HasCreatures flag, Pass2 returns nothing, so
		/// its work is not handed back for further chaining.
		/// </summary>
		void BatchDynamicPass2(JobHandle dependsOn, StateMachineManager smm);

		void HandleMissingPlaceables();

		JobHandle PresentFogOfWarMask(NativeArray<ushort> fogOfWarMask, JobHandle dependsOn);

		JobHandle OnHideVolumesUpdated(ShaderStateManager ssm, JobHandle jobHandle);

		bool Update();
	}

	public interface ICreaturePresentation
	{
		void ClearAll();

		void ApplyAllHideVolumesWithinBoundsToCreatures(Bounds bounds, NativeList<HideVolume> hideVolumes);
	}

	public interface IGmBlockPresentation
	{
		void OnGmBlockAdded(AtmosphereBlock gmBlock);

		void OnGmBlockAdded(TextBlock gmBlock);

		void OnGmBlockAdded(CinematicBlock gmBlock);

		void OnGmBlockRemoved(NGuid id);

		void OnGmBlockStateChanged(AtmosphereBlock gmBlock);

		void OnGmBlockStateChanged(TextBlock gmBlock);

		void OnGmBlockStateChanged(CinematicBlock gmBlock);

		void ClearAll();
	}

	public interface IHideVolumePresentation
	{
		void OnHideVolumeAdded(HideVolume volume);

		void OnHideVolumeRemoved(HideVolume volume);

		void OnHideVolumeStateChanged(HideVolume volume);

		void ClearAll();
	}

	public interface IPresentationOwner
	{
		string Name { get; }

		ulong Code { get; }

		Bounds Bounds { get; }

		void ProvideActiveAssetSets(List<IAssetSet> sets);

		StateMachineManager StateMachineManager { get; }
	}

	public interface IAssetSet
	{
		JobHandle SurveyAssets(uint dataSetIndex, NativeList<AssetSurveyEntry> results, NativeList<DynamicPlaceableRoot> dynamicPlaceables, NativeList<NGuid> dynamicPlaceableIds, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<NGuid> missingPlaceables, JobHandle dependsOn);

		JobHandle WriteStaticColliders(NativeHashMap<NGuid, BlobView<PlaceableData>> tiles, NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<PlaceableAssetCollider> placeableAssetColliders, NativeList<RigidBody> results, JobHandle dependsOn);

		/// <summary>
		/// Counterpart of WriteAssetsToBatch: the parameters match its jobs' Create except that
		/// transforms and layouts are left to the asset set, and dataSetIndex and dependsOn are
		/// added. tsBatches is typed for zone batches (TsBatchInfo).
		/// </summary>
		JobHandle WriteAssetBatchDataUnsafely(NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, DataSetIndex dataSetIndex, NGuid placeableId, LayoutSubsection layoutsContainingPlaceable,
			int meshRendererIndex, int subAssetCount, NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeArray<ShaderState> shaderState,
			int outputStartOffset, NativeList<TsBatchInfo> tsBatches, int tsBatchInfoIndex, NativeArray<nint> matricesPtrArr,
			NativeArray<PlaceableGpuIdentifier> identifiers, NativeArray<Bounds> bounds, NativeArray<ushort> volumeMasks, JobHandle dependsOn);

		JobHandle WriteStaticLightsToBatch(DataSetIndex dataSetIndex, NativeList<PlaceableLocalAssetData> placeableAssetInfo, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeHashMap<NGuid, int> placeablesWithLights,
			NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb, int gpuLightOffset, NativeList<PlaceableLightManager.LightSet.LightLayout> localLightLayouts,
			PlaceableLightManager.LightSet lightSet, NativeArray<ShaderState> shaderState, JobHandle dependsOn);

		JobHandle ReDropInAssetsByIds(NativeList<NGuid> ids, float time, NativeArray<ShaderState> shaderState, JobHandle dependsOn);
	}

	/// <summary>
	/// Adds to IAssetSet operations keyed by a disabledId and HistoryIds, plus lookups of a layout
	/// by id or by raw pointer.
	/// </summary>
	public interface ITransitoryAssets : IAssetSet
	{
		JobHandle DropIn(float time, NativeArray<ShaderState> shaderState);

		JobHandle DisableIntersectingSelection(Selection selection, uint disabledId, JobHandle dependsOn);

		JobHandle EnableInTimeById(HistoryIds pointInTime, uint disabledId);

		JobHandle DisableById(HistoryIds pointInTime, uint disabledId);

		unsafe bool TryGetAssetLayoutFromPointer(void* ptr, out PlaceableLayout* layoutPtr);

		bool TryGetLayout(uint layoutId, out PlaceableLayout layout);

		JobHandle UpdateHighlight(Bounds searchBound, Bounds newBounds, float time, NativeArray<ShaderState> localShaderState);
	}

	/// <summary>
	/// The in modifier makes T contravariant, so a receiver for a base message type can stand in
	/// for one of a derived type; IHostLink uses the same variance.
	/// </summary>
	public interface IExternalOpReceiver<in T>
	{
		void OnOp(T msg, MessageInfo msgInfo);
	}

	public interface IHostLink<in T>
	{
		ClientGuid HostClientGuid { get; }

		void RegisterReceiver(IOpReceiver board);

		void SubmitToHost(T msgQueue);
	}

	public interface IOpReceiver : IDisposable
	{
		ulong MostRecentGlobalId { get; }

		Client LocalClient { get; }

		InboundMessageQueue InboundOps { get; }

		int FlushMessagesForOldDestination(ClientGuid newDestination);
	}

	/// <summary>
	/// WriteAssetsToBatch.Impl calls GetUnityBatchId with a batch number from
	/// TsBatchInfo.CalcBatchedIndex and uses the result to index its array of matrix pointers.
	/// </summary>
	public interface ITsBatchInfo
	{
		ushort GetUnityBatchId(int index);
	}

	/// <summary>
	/// The self-referencing constraint lets generic code take a concrete unmanaged struct
	/// implementing this interface and call Visit on it without boxing.
	/// </summary>
	public interface PlacableVisitor<T> where T : unmanaged, PlacableVisitor<T>
	{
		void Visit(in PlaceableLayout placeableLayout, in Placeable placeable, ref ShaderState shaderState, float time);
	}

	public interface IZoneCollator
	{
		void Add(Zone.CollatedZoneData collatedZoneData);
	}

	public interface ITimeProvider
	{
		float Time { get; }
	}

	public interface SubAssetRendererVisitor
	{
		bool ShouldBeDrawn(ref Bounds selectionBounds, ref ShaderState shaderState);
	}

	public interface IFogData
	{
		Mesh ToMesh();

		Mesh ToMesh(Mesh fowMesh);
	}

	/// <summary>
	/// Hook for extra data in board sync: serializing receives only a writer, while deserializing
	/// also receives the Board.
	/// </summary>
	public interface IExternalSyncDataProvider
	{
		void OnBoardSyncSerialize(Writer writer);
		
		void OnBoardSyncDeserialize(Board board, Reader reader);
	}

	/// <summary>
	/// Overloads name an area in several forms: one zone coordinate, a Zone, a sector id, a
	/// sub-board and sector pair, or a min and max pair of coordinates or of sub-board and sector.
	/// </summary>
	public interface IBoardModificationTracker
	{
		bool OnMessage(short3 zoneCoord, in StateMessage stateMessage);

		void OnMessageDontMarkModified(SubBoardSectorId id, in StateMessage stateMessage);

		bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 zoneCoord);

		bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 minZoneCoord, short3 maxZoneCoord);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 zoneCoord, Board.ChangeKind changeKind);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(Zone zone, Board.ChangeKind changeKind);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardSectorId id, Board.ChangeKind changeKind);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 minZoneCoord, short3 maxZoneCoord, Board.ChangeKind changeKind);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId subBoardId, SectorId sectorId, Board.ChangeKind changeKind);

		bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId minSubBoard, SectorId minSector, SubBoardId maxSubBoard, SectorId maxSector, Board.ChangeKind changeKind);
	}
}

/*
 * Stores one client's placed assets in a zone and schedules the Unity jobs that read or change
 * them. The data sits in two pairs of asset and layout lists. The live pair is Placeables with
 * ActiveLayouts, and the undone-deleted pair is UndoneDeletedTransforms with UndoneDeletedLayouts.
 * In each pair, every layout covers AssetCount consecutive asset entries, in layout order.
 * InactiveLayouts is a stack of layouts removed by UndoAdd; their assets stay past
 * Placeables.ActiveLength until RedoAdd restores them or ForgetInactive drops them. Most
 * operations schedule one job per pair, chaining them when they share outputs or combining handles
 * otherwise, and the caller must complete the returned handle before touching the lists again.
 */
using Bounce;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Runtime;
using Spaghet.VM;
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace DataModel {
	/// <summary>
	/// SurveyAssets, WriteAssetBatchDataUnsafely and WriteStaticLightsToBatch number the live pair
	/// 0 and the undone-deleted pair 1.
	/// </summary>
	public class ClientZoneData : IAssetSet, IDisposable {
		public Client Client;
		/// <summary>
		/// Only the first ActiveLength entries are current. UndoAdd and RedoAdd move that boundary
		/// without moving data, so the entries past it belong to the layouts in InactiveLayouts.
		/// </summary>
		public NativeGreedyList<Placeable> Placeables;
		/// <summary>
		/// Each layout owns the next AssetCount entries of Placeables, so walking layouts in order
		/// with a running sum gives each layout's start index.
		/// </summary>
		public NativeList<PlaceableLayout> ActiveLayouts;
		/// <summary>
		/// UndoAdd pushes a group's layouts last-first, so the group's leading layout ends up on
		/// top, where RedoAdd pops it first.
		/// </summary>
		public NativeList<PlaceableLayout> InactiveLayouts;
		/// <summary>
		/// Kept apart from the live pair, but nearly every job run over the live pair is also run
		/// over this pair. ForgetInactive empties it after optionally handing it to
		/// InactiveZoneData.
		/// </summary>
		public NativeGreedyList<Placeable> UndoneDeletedTransforms;
		public NativeList<PlaceableLayout> UndoneDeletedLayouts;

		/// <summary>
		/// With initData false, no lists are allocated, so DeserializeForSync can supply every list
		/// through the reader. Otherwise the five lists use Allocator.Persistent and must be
		/// released through Dispose.
		/// </summary>
		public ClientZoneData(Client client, bool initData = true) {
			this.Client = client;
			if(initData) {
				UndoneDeletedTransforms = new NativeGreedyList<Placeable>(100, Allocator.Persistent);
				Placeables = new NativeGreedyList<Placeable>(Allocator.Persistent);
				ActiveLayouts = new NativeList<PlaceableLayout>(20, Allocator.Persistent);
				InactiveLayouts = new NativeList<PlaceableLayout>(20, Allocator.Persistent);
				UndoneDeletedLayouts = new NativeList<PlaceableLayout>(20, Allocator.Persistent);
			}
		}

		/// <summary>
		/// Releases all five persistent lists. Any job still using them must be completed first, or
		/// Unity's job safety checks will reject the disposal.
		/// </summary>
		public void Dispose() {
			Placeables.Dispose();
			UndoneDeletedTransforms.Dispose();
			ActiveLayouts.Dispose();
			InactiveLayouts.Dispose();
			UndoneDeletedLayouts.Dispose();
		}

		/// <summary>
		/// The undone-deleted layouts are collated after the active ones, into the same dstLayouts
		/// and lookup. That is why the second job is chained on the first rather than run alongside
		/// it.
		/// </summary>
		public JobHandle CollateLayoutsForSector(NativeList<SerializedPlaceableLayout> dstLayouts, NativeHashMap<NGuid, int> collatedLayoutLookup, JobHandle dependsOn) {
			var db = AssetDb.Placeables;
			var job = Zone.CollateLayoutsForSectorJob.Create(ActiveLayouts, dstLayouts, collatedLayoutLookup, db).Schedule(dependsOn);
			job = Zone.CollateLayoutsForSectorJob.Create(UndoneDeletedLayouts, dstLayouts, collatedLayoutLookup, db).Schedule(job);
			return job;
		}

		/// <summary>
		/// Live assets are serialized first, then undone-deleted ones. The two jobs are chained
		/// because both append to the same destination lists and share collatedLayoutLookup and the
		/// script-state lists.
		/// </summary>
		public JobHandle CollectPlaceablesForSector(float3 zoneOrigin, NativeList<SerializedPlaceable> dstPlaceables, NativeList<int> dstPlaceableIndices, NativeList<SerializedPlaceableLayout> dstLayouts, NativeHashMap<NGuid, int> collatedLayoutLookup, NativeList<PrivateState> srcScriptState, NativeList<PrivateState.Serialized> dstScriptState, JobHandle dependsOn) {
			var job = Zone.CollectPlaceablesForSectorJob.Create(zoneOrigin, Placeables, dstPlaceableIndices, ActiveLayouts, dstPlaceables, dstLayouts, collatedLayoutLookup, srcScriptState, dstScriptState).Schedule(dependsOn);
			job = Zone.CollectPlaceablesForSectorJob.Create(zoneOrigin, UndoneDeletedTransforms, dstPlaceableIndices, UndoneDeletedLayouts, dstPlaceables, dstLayouts, collatedLayoutLookup, srcScriptState, dstScriptState).Schedule(job);
			return job;
		}

		/// <summary>
		/// The write order here is the sync format. DeserializeForSync reads the client and the
		/// five collections in exactly this sequence, so any change on one side must be mirrored on
		/// the other.
		/// </summary>
		public void SerializeForSync(BrSerialize.Writer writer) {
			writer.Write(this.Client);
			writer.WriteCollection(this.Placeables);
			writer.WriteCollection(this.ActiveLayouts);
			writer.WriteCollection(this.InactiveLayouts);
			writer.WriteCollection(this.UndoneDeletedTransforms);
			writer.WriteCollection(this.UndoneDeletedLayouts);
		}

		public static void DeserializeForSync(BrSerialize.Reader reader, out ClientZoneData cza) {
			reader.Read(out Client client);
			// Allocation is skipped because each ReadCollection below supplies its list through
			// the out parameter.
			cza = new ClientZoneData(client, false);
			reader.ReadCollection(out cza.Placeables);
			reader.ReadCollection(out cza.ActiveLayouts);
			reader.ReadCollection(out cza.InactiveLayouts);
			reader.ReadCollection(out cza.UndoneDeletedTransforms);
			reader.ReadCollection(out cza.UndoneDeletedLayouts);
		}

		/// <summary>
		/// Ends the chance to redo an undone add. When inactiveZoneData is given, the
		/// undone-deleted layouts and the active part of their transforms are first migrated there.
		/// In every case, both undone-deleted lists and InactiveLayouts are then emptied. The add
		/// paths and the acting-client delete paths call this before writing to the live pair, so
		/// no inactive layout is left pointing at asset slots that new data reuses.
		/// </summary>
		public void ForgetInactive(InactiveZoneData inactiveZoneData) {
			int preserve = UndoneDeletedLayouts.Length;
			if(inactiveZoneData != null) {
				// Only entries up to ActiveLength are handed over, matching the layouts in
				// UndoneDeletedLayouts.
				NativeArray<Placeable> deleted = UndoneDeletedTransforms.ActiveAsArray();
				inactiveZoneData.MigrateAssets(UndoneDeletedLayouts, deleted);
			}
			UndoneDeletedTransforms.Clear();
			UndoneDeletedLayouts.Clear();
			InactiveLayouts.Clear();
		}

		/// <summary>
		/// Both jobs start from dependsOn and may run in parallel. The live pair is read through
		/// FullAsArray with InactiveLayouts, so assets of undone adds also receive ids; the
		/// undone-deleted pair has no inactive layouts to pass.
		/// </summary>
		public JobHandle AssignShaderStateIds(IBoardPresentation boardPresentation, float time, JobHandle dependsOn) {
			return JobHandle.CombineDependencies(
				boardPresentation.ShaderStateManager.AssignShaderStateIdsAsJob(Placeables.FullAsArray(), ActiveLayouts, InactiveLayouts, time, dependsOn),
				boardPresentation.ShaderStateManager.AssignShaderStateIdsAsJob(UndoneDeletedTransforms.FullAsArray(), UndoneDeletedLayouts, time, dependsOn)
			);
		}

		/// <summary>
		/// Returns the ids of every stored asset in both pairs, including the tail past
		/// ActiveLength. Both jobs are scheduled with an empty dependency, so the caller must
		/// ensure nothing else is writing these lists.
		/// </summary>
		public JobHandle ReturnShaderStateIds(IBoardPresentation boardPresentation) {
			return JobHandle.CombineDependencies(
				boardPresentation.ShaderStateManager.ReturnShaderStateIdsAsJob(Placeables.FullAsArray(), new JobHandle()),
				boardPresentation.ShaderStateManager.ReturnShaderStateIdsAsJob(UndoneDeletedTransforms.FullAsArray(), new JobHandle())
			);
		}

		/// <summary>
		/// The two passes are chained rather than combined because both add into the same copied
		/// multimap, copiedAssetsTotals and minPosPerZone.
		/// </summary>
		public JobHandle CopyIntersecting(Selection selection, bool useGlobalHistoryId, NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied, NativeHashMap<NGuid, int> copiedAssetsTotals, NativeArray<float3> minPosPerZone, JobHandle dependsOn) {
			dependsOn = ClientZoneJobs.CopyIntersectingJob.Create(
				selection,
				useGlobalHistoryId,
				Placeables,
				ActiveLayouts,
				AssetDb.Placeables,
				copied,
				copiedAssetsTotals,
				minPosPerZone
			).Schedule(dependsOn);
			dependsOn = ClientZoneJobs.CopyIntersectingJob.Create(
				selection,
				useGlobalHistoryId,
				UndoneDeletedTransforms,
				UndoneDeletedLayouts,
				AssetDb.Placeables,
				copied,
				copiedAssetsTotals,
				minPosPerZone
			).Schedule(dependsOn);
			return dependsOn;
		}

		/// <summary>
		/// Uses the same two-pass, chained scheme as CopyIntersecting, but chooses assets by a
		/// point in history instead of a selection.
		/// </summary>
		public JobHandle CopyInTime(HistoryIds pointInTime, bool useGlobalHistoryId, NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied, NativeHashMap<NGuid, int> copiedAssetsTotals, NativeArray<float3> minPosPerZone, JobHandle dependsOn) {
			dependsOn = ClientZoneJobs.CopyInTimeJob.Create(
				pointInTime,
				useGlobalHistoryId,
				Placeables,
				ActiveLayouts,
				AssetDb.Placeables,
				copied,
				copiedAssetsTotals,
				minPosPerZone
			).Schedule(dependsOn);
			dependsOn = ClientZoneJobs.CopyInTimeJob.Create(
				pointInTime,
				useGlobalHistoryId,
				UndoneDeletedTransforms,
				UndoneDeletedLayouts,
				AssetDb.Placeables,
				copied,
				copiedAssetsTotals,
				minPosPerZone
			).Schedule(dependsOn);

			return dependsOn;
		}

		/// <summary>
		/// <para>Discovers if zone has assets with given layout and shader state id.</para>
		/// </summary>
		public bool LocalFindHistoryIdsForAsset(uint layoutId, int primaryShaderStateId, out HistoryIds historyIds) {
			// The live pair is searched first, and the undone-deleted pair only if that fails.
			// When both pairs match, historyIds therefore comes from the live layout.
			return
				LocalFindHistoryIdsForAsset(ActiveLayouts, Placeables.FullAsArray(), layoutId, primaryShaderStateId, out historyIds) ||
				LocalFindHistoryIdsForAsset(UndoneDeletedLayouts, UndoneDeletedTransforms.FullAsArray(), layoutId, primaryShaderStateId, out historyIds);
		}

		/// <summary>
		/// Layouts own consecutive runs of assets, so attributesIndex tracks where the current
		/// layout's run starts. For example, with AssetCounts 3 and 2 and layoutId matching the
		/// second layout, the index jumps to 3, then assets 3 and 4 are tested. A matching layout
		/// without the shader id still leaves the index at the next run's start, so later layouts
		/// with the same id are searched correctly. With no match, historyIds is default and false
		/// is returned.
		/// </summary>
		public static bool LocalFindHistoryIdsForAsset(NativeArray<PlaceableLayout> layouts, NativeArray<Placeable> assets, uint layoutId, int primaryShaderStateId, out HistoryIds historyIds) {
			int attributesIndex = 0;
			for(int i = 0, l = layouts.Length; i < l; ++i) {
				int nextAttributesIndex = attributesIndex + layouts[i].AssetCount;
				if(layouts[i].CzaLocalUniqueId == layoutId) {
					while(attributesIndex < nextAttributesIndex) {
						if(assets[attributesIndex].ShaderStateId == primaryShaderStateId) {
							historyIds = layouts[i].HistoryIds;
							return true;
						}
						++attributesIndex;
					}
				} else {
					attributesIndex = nextAttributesIndex;
				}
			}

			historyIds = default;
			return false;
		}

		/// <summary>
		/// Schedules one job that places the copied layouts and assets into this zone, relative to
		/// pasteOrigin and the copy's rough origin, rotated by angleI. With committed ids, inactive
		/// data is forgotten, the job writes straight into the live pair, and both outs are
		/// default. Otherwise new persistent lists are allocated, returned through transforms and
		/// layouts, and filled instead; CommitAddingOfAssets takes lists of this shape. The outs
		/// are not ready until the returned handle completes.
		/// </summary>
		public JobHandle PasteCopied(IBoardPresentation boardPresentation, short3 zoneCoord, bool isPresenting, NativeIdGeneratorInt64 layoutIdGenerator, InactiveZoneData inactiveZoneData, HistoryIds ids, Copied copied, StateMachineManager stateMachineManager, Bounds zoneBounds, float3 pasteOrigin, byte angleI, NativeFixedStack<short3>.ParallelPusher zonePusher, NativeArray<HideVolume> hideVolumes, float time, NativeArray<ulong> debugIds, out NativeGreedyList<Placeable> transforms, out NativeList<PlaceableLayout> layouts) {
			NativeArray<ShaderState> shaderStateStorage;
			NativeSharedInt shaderStateIdsStart;
			NativeFixedStack<int> shaderStateIds;
			// The shader-state storage, the shared start counter and the free-id stack are the
			// manager's own containers. They are passed into the job so it takes ids directly as
			// it places assets.
			boardPresentation.ShaderStateManager.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);
			NativeFixedStack<int>.ParallelPopper shaderStateIdsDispatch = shaderStateIds.GetParallelPopper();

			NativeList<PrivateState> srcScriptState = default;
			NativeSharedIntArray scriptStateIds = default;
			NativeHashMap<UniqueScriptId, int> inverseScriptStateIds = default;
			stateMachineManager.GetInternalState(out srcScriptState, out scriptStateIds, out inverseScriptStateIds);

			NativeHashMap<NGuid, PlaceableLoadState> loadedPlaceables = default;
			NativeGreedyList<Placeable> placeableAssets;
			NativeList<PlaceableLayout> placeableLayouts;
			NativeList<int> batchRequestIds;
			JobHandle assignShaderStateIdsJob;
			NativeList<PlaceableLocalAssetData> placeables = default;
			NativeList<PlaceableAssetCollider> assetColliders = default;
			PlaceableManager.GetInternalPlaceableData(out placeables, out loadedPlaceables, out assetColliders);

			if(ids.IsCommitted) {
				ForgetInactive(inactiveZoneData);
				transforms = default;
				layouts = default;
				placeableAssets = Placeables;
				placeableLayouts = ActiveLayouts;
			} else {
				transforms = new NativeGreedyList<Placeable>(100, Allocator.Persistent);
				layouts = new NativeList<PlaceableLayout>(100, Allocator.Persistent);
				placeableAssets = transforms;
				placeableLayouts = layouts;
			}
			// This TempJob list lives only for the job. Its Dispose is chained on the handle
			// below, so it is freed after the job finishes without blocking this thread.
			batchRequestIds = new NativeList<int>(Allocator.TempJob);

			assignShaderStateIdsJob = ClientZoneJobs.PasteCopiedJob.Create(
				ids,
				zoneCoord,
				placeableAssets,
				placeableLayouts,
				layoutIdGenerator,
				zoneBounds,
				copied.Layouts,
				copied.Assets,
				srcScriptState,
				scriptStateIds,
				inverseScriptStateIds,
				AssetDb.Placeables,
				loadedPlaceables,
				shaderStateStorage,
				shaderStateIdsStart,
				shaderStateIdsDispatch,
				hideVolumes,
				time,
				pasteOrigin,
				copied.RoughBoundsInfo.Origin,
				angleI,
				Client,
				isPresenting,
				zonePusher,
				batchRequestIds
			).Schedule();
			// Dispose with a JobHandle schedules the release after the job. The returned handle
			// includes that release, so a caller waiting on the result also waits for the frees.
			assignShaderStateIdsJob = batchRequestIds.Dispose(assignShaderStateIdsJob);
			assignShaderStateIdsJob = shaderStateIdsDispatch.Dispose(assignShaderStateIdsJob);

			return assignShaderStateIdsJob;
		}

		/// <summary>
		/// Merges uncommitted transforms and layouts into the live pair. Whether shader ids exist
		/// is judged from the first transform only, with 0 meaning none. A presenting client
		/// assigns ids if they are missing, and a non-presenting one returns any ids it holds.
		/// Every layout is then stamped with ids, and both lists are appended in order, so layout
		/// runs stay aligned with the new assets. The inputs are read but not disposed here.
		/// </summary>
		public void CommitAddingOfAssets(HistoryIds ids, IBoardPresentation boardPresentation, bool isPresenting, float time, InactiveZoneData inactiveZoneData, NativeGreedyList<Placeable> transforms, NativeList<PlaceableLayout> layouts) {
			ForgetInactive(inactiveZoneData);
			ShaderStateManager shaderStateManager = boardPresentation.ShaderStateManager;
			// The length check stops transforms[0] from being read on an empty list; an empty list
			// counts as having no ids.
			bool hasValues = transforms.ActiveLength > 0 && transforms[0].ShaderStateId != 0;

			if(isPresenting) {
				if(!hasValues) {
					ShaderState.StateGen stateGen = new ShaderState.StateGen(time);
					// The scratch id list is released when the using block ends.
					using(NativeList<int> shaderStateIds = new NativeList<int>(Allocator.TempJob)) {
						shaderStateManager.AssignShaderStateIds(shaderStateIds, transforms.ActiveAsArray(), layouts, ref stateGen);
					}
				}
			} else if(hasValues) {
				shaderStateManager.ReturnShaderStateIds(transforms.ActiveAsArray());
			}

			// Stamping happens before AddRange, which copies the layout structs into
			// ActiveLayouts, so later edits to layouts would not reach them.
			for(int i = 0; i < layouts.Length; ++i) {
				layouts.ElementRef(i).HistoryIds = ids;
			}
			int offset = Placeables.ActiveLength;
			Placeables.AddRange(transforms.ActiveAsArray());
			ActiveLayouts.AddRange(layouts);
		}

		/// <summary>
		/// Adds a grid of copies of one asset. assetsCount gives the copies per axis, and its
		/// component product is the total; for example, (2,1,3) gives 6. As in PasteCopied,
		/// committed ids write straight into the live pair after forgetting inactive data, while
		/// uncommitted ids get new persistent out lists with capacity 100. One job does the work,
		/// and the outs are incomplete until the returned handle finishes.
		/// </summary>
		public JobHandle AddAssets(IBoardPresentation boardPresentation, InactiveZoneData inactiveZoneData, bool isPresenting, HistoryIds ids, NGuid assetId, float3 rotatedAssetSize, int3 assetIndexStride, int3 assetsCount, byte angle, int3 localTileIndexI, int3 zoneIndexOriginI, short3 zoneCoord, StateMachineManager stateMachineManager, uint localLayoutId, float time, NativeIdGeneratorInt64 layoutIdGenerator, NativeArray<HideVolume> hideVolumes, ulong debugId, out NativeGreedyList<Placeable> assets, out NativeList<PlaceableLayout> layouts) {
			int count = bmath.cproduct(assetsCount);
			NativeGreedyList<Placeable> transforms;
			NativeList<PlaceableLayout> placeableLayouts;

			if(ids.IsCommitted) {
				ForgetInactive(inactiveZoneData);
				assets = default;
				layouts = default;
				transforms = Placeables;
				placeableLayouts = ActiveLayouts;
			} else {
				assets = new NativeGreedyList<Placeable>(100, Allocator.Persistent);
				layouts = new NativeList<PlaceableLayout>(100, Allocator.Persistent);
				transforms = assets;
				placeableLayouts = layouts;
			}

			NativeArray<ShaderState> shaderStateStorage;
			NativeSharedInt shaderStateIdsStart;
			NativeFixedStack<int> shaderStateIds;
			boardPresentation.ShaderStateManager.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);


			NativeList<PrivateState> srcScriptState = default;
			NativeSharedIntArray scriptStateIds = default;
			NativeHashMap<UniqueScriptId, int> inverseScriptStateIds = default;
			stateMachineManager.GetInternalState(out srcScriptState, out scriptStateIds, out inverseScriptStateIds);

			// Placeables
			NativeHashMap<NGuid, PlaceableLoadState> loadedPlaceables = default;
			NativeList<PlaceableLocalAssetData> placeables = default;
			NativeList<PlaceableAssetCollider> assetColliders = default;
			PlaceableManager.GetInternalPlaceableData(out placeables, out loadedPlaceables, out assetColliders);

            NativeFixedStack<int>.ParallelPopper shaderStateIdsDispatch = shaderStateIds.GetParallelPopper();
            int numAssets = bmath.cproduct(assetsCount);
            // One slot per asset. UninitializedMemory leaves the contents undefined, and the array
            // is freed by the Dispose chained after the job.
            NativeArray<int> batchRequestIds = new NativeArray<int>(numAssets, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            JobHandle assignShaderStateIdsJob = ClientZoneJobs.AddAssetsJob.Create(
				transforms,
				rotatedAssetSize,
				assetIndexStride,
				assetsCount,
				angle,
				localTileIndexI,
				zoneIndexOriginI,
				placeableLayouts,
				localLayoutId,
				assetId,
				ids,
				isPresenting,

				shaderStateStorage,
				shaderStateIdsStart,
				shaderStateIdsDispatch,

				hideVolumes,
				time,
				batchRequestIds,

				Client,

				srcScriptState,
				scriptStateIds,
				inverseScriptStateIds,

				AssetDb.Placeables,
				loadedPlaceables,

				debugId
			).Schedule();
			
			assignShaderStateIdsJob = batchRequestIds.Dispose(assignShaderStateIdsJob);
			assignShaderStateIdsJob = shaderStateIdsDispatch.Dispose(assignShaderStateIdsJob);
			
			return assignShaderStateIdsJob;
		}

		/// <summary>
		/// Adds exactly one asset synchronously, without a job. The new layout id is used both as
		/// the layout's own id and as the id it follows, making it the head of its own group with
		/// AssetCount 1. Scripted assets request a state slot; otherwise scriptStateId stays -1. A
		/// shader state id is acquired only when presenting, else it is 0, which
		/// CommitAddingOfAssets reads as no id. Committed and uncommitted ids split as in
		/// AddAssets, with capacity 1 for the out lists.
		/// </summary>
		public void AddAsset(IBoardPresentation boardPresentation, InactiveZoneData inactiveZoneData, HistoryIds ids, NGuid assetId, byte angleI, Bounds selectionBounds, float3 worldOrigin, byte hideMask, StateMachineManager stateMachineManager, bool isPresenting, NativeIdGeneratorInt64 layoutIdGenerator, float time, ShaderState.DropInAnimationKind dropIn, ulong debugId, out NativeGreedyList<Placeable> assets, out NativeList<PlaceableLayout> layouts) {
			NativeGreedyList<Placeable> transforms;
			NativeList<PlaceableLayout> placeableLayouts;

			if(ids.IsCommitted) {
				ForgetInactive(inactiveZoneData);
				assets = default;
				layouts = default;
				transforms = Placeables;
				placeableLayouts = ActiveLayouts;
			} else {
				assets = new NativeGreedyList<Placeable>(1, Allocator.Persistent);
				layouts = new NativeList<PlaceableLayout>(1, Allocator.Persistent);
				transforms = assets;
				placeableLayouts = layouts;
			}

			uint localLayoutId = (uint)layoutIdGenerator.GenId();
			BlobView<PlaceableData> data = AssetDb.GetPlaceableData(assetId);
			PlaceableKind kind = data.Value.Kind;
			int scriptStateId = -1;
			ShaderState state;
			int stateId;
			Placeable transform;
			PlaceableLayout layout;
			AssetsDataView.Index assetDataIndex = default;

			if(data.Value.HasScript) {
				PlaceableManager.TryGetAssetDataIndexForPlaceable(assetId, out assetDataIndex);
				scriptStateId = stateMachineManager.RequestStateSlot(Client.Id, data, assetDataIndex);
			}

			// The drop-in kind comes from the caller, while the other animation fields are fixed.
			// The hide mask is applied on the next line, before the state is acquired.
			state = new ShaderState(0, time, 0, dropIn, ShaderState.DropInDirection.In, ShaderState.AdditiveAnimationKind.None, ShaderState.AdditiveDirection.Out, ShaderState.AdditiveModifier.Option0);
			state.HideVolumeState = hideMask;
			stateId = (isPresenting ? boardPresentation.ShaderStateManager.AcquireAndAssignShaderStateRef(state) : 0);
			transform = new Placeable(worldOrigin, selectionBounds, angleI, scriptStateId, stateId);
			transforms.Add(transform);
			layout = new PlaceableLayout(localLayoutId, localLayoutId, assetId, kind, ids, 1);
			placeableLayouts.Add(ref layout);
		}

		/// <summary>
		/// Collects the ids of every layout in the add group led by startingLayoutId.
		/// InactiveLayouts is searched first for a run of layouts following that id. Failing that,
		/// ActiveLayouts is searched for the leading layout itself, which must follow its own id,
		/// and it is gathered together with the contiguous followers after it. For example, active
		/// layouts with FollowsId 7, 7, 7, 9 and start 7 at index 0 yield three ids. Returns false
		/// if neither list holds the group.
		/// </summary>
		public bool FillWithLayoutsForAdd(uint startingLayoutId, NativeList<uint> foundLayoutIds, bool includeInactive = false) {
			int length = InactiveLayouts.Length;
			for(int i = 0; i < length; ++i) {
				if(InactiveLayouts[i].FollowsId == startingLayoutId) {
					BDebug.AssertHard(InactiveLayouts[i].FollowsId == startingLayoutId);

					// The scan stops at the list end or at the first layout following another id,
					// so only one contiguous run is collected.
					while(i < length && InactiveLayouts[i].FollowsId == startingLayoutId) {
						PlaceableLayout layout = InactiveLayouts[i];
						foundLayoutIds.Add(layout.CzaLocalUniqueId);
						++i;
					}
					return true;
				}
			}

			length = ActiveLayouts.Length;
			for(int i = 0; i < length; ++i) {
				if(ActiveLayouts[i].CzaLocalUniqueId == startingLayoutId) {
					BDebug.AssertHard(ActiveLayouts[i].FollowsId == startingLayoutId);

					while(i < length && ActiveLayouts[i].FollowsId == startingLayoutId) {
						PlaceableLayout layout = ActiveLayouts[i];
						foundLayoutIds.Add(layout.CzaLocalUniqueId);
						++i;
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Reverts the most recent add group. Layouts are popped from ActiveLayouts until one that
		/// is not a follow-on, and each is pushed to InactiveLayouts with DisabledBy cleared. Each
		/// layout's assets are hidden by shrinking Placeables.ActiveLength. For trailing layouts A,
		/// B (follow-on), C (follow-on), it pops C, B, A, leaving A on top. The asset data stays in
		/// place for RedoAdd, and an empty list returns at once.
		/// </summary>
		public void UndoAdd() {
			while(ActiveLayouts.Length > 0) {
				PlaceableLayout last = ActiveLayouts.Pop();
				last.DisabledBy = default;
				InactiveLayouts.Add(ref last);
				// This works because the last layout's assets are always the last AssetCount
				// active entries.
				Placeables.ActiveLength -= last.AssetCount;
				if(!last.FollowOn) {
					break;
				}
			}
		}
		
		/// <summary>
		/// The scans of the two pairs run in parallel from dependsOn, and both write into the same
		/// shaderState array.
		/// </summary>
		public JobHandle ReDropInAssetsByIds(NativeList<NGuid> ids, float time, NativeArray<ShaderState> shaderState, JobHandle dependsOn) {
			return JobHandle.CombineDependencies(
				ClientZoneJobs.ReDropInAssetsByIdJob.Create(Placeables, ActiveLayouts, ids, time, shaderState).Schedule(dependsOn),
				ClientZoneJobs.ReDropInAssetsByIdJob.Create(UndoneDeletedTransforms, UndoneDeletedLayouts, ids, time, shaderState).Schedule(dependsOn)
			);
		}

		/// <summary>
		/// Inverse of UndoAdd. It pops the leading layout, which must not be a follow-on, then
		/// keeps popping while the top is a follow-on. Each layout is restored with the new ids,
		/// and ActiveLength grows by its AssetCount. From the stack A, B, C with A on top, it
		/// restores A, B, C in that order. The first Pop has no length check, so an undone add must
		/// exist. With redropIn and a presentation, a job replays the drop-in for the restored
		/// layout range; otherwise the default handle is returned.
		/// </summary>
		public JobHandle RedoAdd(HistoryIds ids, IBoardPresentation boardPresentation, bool redropIn, float time) {
			int pre = ActiveLayouts.Length;

			PlaceableLayout fLayout = InactiveLayouts.Pop();
			BDebug.AssertHard(!fLayout.FollowOn, "Leading layout in RedoAdd is a followOn layout");
			// A local function taking the layout by ref gives the lead and each follow-on the same
			// history stamp and the same length update.
			void localAdd(ref PlaceableLayout fLayout) {
				fLayout.HistoryIds = ids;
				Placeables.ActiveLength += fLayout.AssetCount;
				ActiveLayouts.Add(ref fLayout);
			}

			localAdd(ref fLayout);
			PlaceableLayout next = default;
			// TryPeek ends the loop on an empty stack as well as at the next group's leading
			// layout.
			while(InactiveLayouts.TryPeek(out next) && next.FollowOn) {
				fLayout = InactiveLayouts.Pop();
				localAdd(ref fLayout);
			}
			if(boardPresentation != null && redropIn) {
				NativeArray<ShaderState> shaderStateStorage;
				NativeSharedInt shaderStateIdsStart;
				NativeFixedStack<int> shaderStateIds;
				boardPresentation.ShaderStateManager.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);
				int post = ActiveLayouts.Length;
				// The layouts from index pre up to post are exactly the ones restored above, and
				// they are the range the re-drop job animates.
				if(post > pre) {
					return ClientZoneJobs.ReDropInAssets.Create(Placeables, ActiveLayouts, pre, post, time, shaderStateStorage).Schedule();
				}
			}
			return default;
		}

		/// <summary>
		/// Moves every live layout and its asset run into inactiveZoneData, then empties the live
		/// pair. running holds each layout's start in the asset array; with AssetCounts 2 and 3,
		/// the offsets passed are 0 and 2. ForgetInactive runs first, so undone-deleted data is
		/// migrated too and no inactive tail remains. inactiveZoneData must not be null when there
		/// are live layouts.
		/// </summary>
		public void MakeInactive(InactiveZoneData inactiveZoneData, bool isPresenting) {
			ForgetInactive(inactiveZoneData);
			int running = 0;
			NativeArray<Placeable> assets = Placeables.FullAsArray();

			for(int i = 0; i < ActiveLayouts.Length; ++i) {
				ref PlaceableLayout layout = ref ActiveLayouts.ElementRef(i);
				inactiveZoneData.MigrateAssets(ref layout, assets, running);
				running += layout.AssetCount;
			}

			Placeables.Clear();
			ActiveLayouts.Clear();
		}

		/// <summary>
		/// Acting-client delete of the single asset described by assetAttrs. Inactive data is
		/// forgotten first, and matching assets leave the live pair for deletedAssetData and
		/// deletedLayouts. Layouts are matched without the global history id, and the scratch
		/// disabledLayouts list is freed by a Dispose chained on the job.
		/// </summary>
		public JobHandle DeleteOwnSingleAsset(InactiveZoneData inactiveZoneData, Selection assetAttrs, NativeIdGeneratorInt64 layoutIdGenerator, NativeGreedyList<Placeable> deletedAssetData, NativeList<PlaceableLayout> deletedLayouts) {
			ForgetInactive(inactiveZoneData);

			ClientZoneJobs.DeleteSingleLayoutPredicate matcher = new ClientZoneJobs.DeleteSingleLayoutPredicate(assetAttrs, false);
			ClientZoneJobs.DeleteSingleDeletePredicate deletePred = new ClientZoneJobs.DeleteSingleDeletePredicate(assetAttrs);
			NativeList<PlaceableLayout> disabledLayouts = new NativeList<PlaceableLayout>(Allocator.TempJob);

			JobHandle handle = ClientZoneJobs.ActingClientDeleteMatchingAssetsJob<ClientZoneJobs.DeleteSingleLayoutPredicate, ClientZoneJobs.DeleteSingleDeletePredicate>.Create(Placeables, ActiveLayouts, deletedAssetData, deletedLayouts, layoutIdGenerator, disabledLayouts, matcher, deletePred).Schedule();
			return disabledLayouts.Dispose(handle);
		}

		/// <summary>
		/// Variant for another client's delete. It does not forget inactive data and uses no
		/// scratch layout list, but it matches the same way as DeleteOwnSingleAsset.
		/// </summary>
		public JobHandle DeleteOthersSingleAsset(InactiveZoneData inactiveZoneData, Selection assetAttrs, NativeIdGeneratorInt64 layoutIdGenerator, NativeGreedyList<Placeable> deletedAssetData, NativeList<PlaceableLayout> deletedLayouts) {
			ClientZoneJobs.DeleteSingleLayoutPredicate matcher = new ClientZoneJobs.DeleteSingleLayoutPredicate(assetAttrs, false);
			ClientZoneJobs.DeleteSingleDeletePredicate deletePred = new ClientZoneJobs.DeleteSingleDeletePredicate(assetAttrs);

			return ClientZoneJobs.DeleteOthersMatchingAssetsJob<ClientZoneJobs.DeleteSingleLayoutPredicate, ClientZoneJobs.DeleteSingleDeletePredicate>.Create(Placeables, ActiveLayouts, deletedAssetData, deletedLayouts, layoutIdGenerator, matcher, deletePred).Schedule();
		}

		/// <summary>
		/// Schedules a disable of the matching live assets under disabledId rather than deleting
		/// them. The undone-deleted pair is not searched here.
		/// </summary>
		public JobHandle DisableSingleAsset(Selection assetAttrs, uint disabledId, bool useGlobalHistoryId) {
			ClientZoneJobs.DeleteSingleLayoutPredicate matcher = new ClientZoneJobs.DeleteSingleLayoutPredicate(assetAttrs, useGlobalHistoryId);
			ClientZoneJobs.DeleteSingleDeletePredicate deletePred = new ClientZoneJobs.DeleteSingleDeletePredicate(assetAttrs);

			return ClientZoneJobs.DisableMatchingAssetsJob<ClientZoneJobs.DeleteSingleLayoutPredicate, ClientZoneJobs.DeleteSingleDeletePredicate>.Create(Placeables, ActiveLayouts, disabledId, matcher, deletePred).Schedule();
		}

		/// <summary>
		/// Each side is optional: the live pair is processed only if deleted is created, and the
		/// undone-deleted pair only if deletedUndone is created. An acting-client delete forgets
		/// inactive data and uses DeleteInTimeJob. Any other delete of the live pair, and every
		/// delete of the undone-deleted pair, uses DeleteOthersInTimeJob, which also takes the
		/// layout id generator. The jobs are chained from dependsOn.
		/// </summary>
		public JobHandle DeleteInTime(InactiveZoneData inactiveZoneData, HistoryIds ids, bool useGlobalHistoryId, bool deletingFromActiveClient, NativeGreedyList<Placeable> deleted, NativeList<PlaceableLayout> deletedLayouts, NativeGreedyList<Placeable> deletedUndone, NativeList<PlaceableLayout> deletedUndoneLayouts, NativeIdGeneratorInt64 layoutIdGenerator, JobHandle dependsOn, bool isPresenting) {
			if(deleted.IsCreated) {
				if(deletingFromActiveClient) {
					ForgetInactive(inactiveZoneData);
					dependsOn = ClientZoneJobs.DeleteInTimeJob.Create(
						ids,
						useGlobalHistoryId,
						Placeables,
						ActiveLayouts,
						deleted,
						deletedLayouts
					).Schedule(dependsOn);
				} else {
					dependsOn = ClientZoneJobs.DeleteOthersInTimeJob.Create(
						ids,
						useGlobalHistoryId,
						Placeables,
						ActiveLayouts,
						deleted,
						deletedLayouts,
						layoutIdGenerator
					).Schedule(dependsOn);
				}
			}

			if(deletedUndone.IsCreated) {
				dependsOn = ClientZoneJobs.DeleteOthersInTimeJob.Create(
					ids,
					useGlobalHistoryId,
					UndoneDeletedTransforms,
					UndoneDeletedLayouts,
					deletedUndone,
					deletedUndoneLayouts,
					layoutIdGenerator
				).Schedule(dependsOn);
			}

			return dependsOn;
		}

		/// <summary>
		/// Schedules a disable on each pair with no dependency and appends both handles for the
		/// caller to combine; the two jobs work on separate lists.
		/// </summary>
		public void DisableInTime(HistoryIds ids, bool useGlobalHistoryId, bool deletingFromActiveClient, uint disabledId, NativeList<JobHandle> jobHandles) {
			if(deletingFromActiveClient) {
				JobHandle jh = ClientZoneJobs.DisableInTimeJob.Create(
					ids,
					useGlobalHistoryId,
					Placeables,
					ActiveLayouts,
					disabledId
				).Schedule();
				jobHandles.Add(ref jh);
			} else {
				JobHandle jh = ClientZoneJobs.DisableInTimeJob.Create(
					ids,
					useGlobalHistoryId,
					Placeables,
					ActiveLayouts,
					disabledId
				).Schedule();
				jobHandles.Add(ref jh);
			}

			JobHandle jh2 = ClientZoneJobs.DisableInTimeJob.Create(
					ids,
					useGlobalHistoryId,
					UndoneDeletedTransforms,
					UndoneDeletedLayouts,
					disabledId
				).Schedule();
			jobHandles.Add(ref jh2);
		}

		/// <summary>
		/// Schedules one by-id disable job per pair with no dependency, appending two handles to
		/// jobHandles.
		/// </summary>
		public void DisableInTimeById(HistoryIds ids, bool useGlobalHistoryId, bool deletingFromActiveClient, uint disabledId, NativeList<JobHandle> jobHandles) {
			JobHandle jh = ClientZoneJobs.DisableInTimeByIdJob.Create(
				ids,
				useGlobalHistoryId,
				Placeables,
				ActiveLayouts,
				disabledId
			).Schedule();
			jobHandles.Add(ref jh);

			JobHandle jh2 = ClientZoneJobs.DisableInTimeByIdJob.Create(
				ids,
				useGlobalHistoryId,
				UndoneDeletedTransforms,
				UndoneDeletedLayouts,
				disabledId
			).Schedule();
			jobHandles.Add(ref jh2);
		}

		/// <summary>
		/// Counterpart of DisableInTimeById: the same two unchained jobs, appending two handles.
		/// </summary>
		public void EnableInTimeById(HistoryIds ids, bool useGlobalHistoryId, bool deletingFromActiveClient, uint disabledId, NativeList<JobHandle> jobHandles) {
			JobHandle jh = ClientZoneJobs.EnableInTimeByIdJob.Create(
				ids,
				useGlobalHistoryId,
				Placeables,
				ActiveLayouts,
				disabledId
			).Schedule();
			jobHandles.Add(ref jh);

			JobHandle jh2 = ClientZoneJobs.EnableInTimeByIdJob.Create(
				ids,
				useGlobalHistoryId,
				UndoneDeletedTransforms,
				UndoneDeletedLayouts,
				disabledId
			).Schedule();
			jobHandles.Add(ref jh2);
		}

		/// <summary>
		/// Restores the assets recorded in a DeletedSubsetOfAssets. The acting client's part first
		/// gets hide volumes and shader state applied, then goes back into the live pair through
		/// its asset-to-layout mapping. The other clients' part goes into the undone-deleted pair.
		/// All steps are chained in this order.
		/// </summary>
		public JobHandle UndoDeleteInTime(HistoryIds historyIds, DeletedSubsetOfAssets deleted, bool isPresenting, ShaderStateManager ssm, float time, NativeList<HideVolume> hideVolumes, NativeIdGeneratorInt64 layoutIdGenerator, JobHandle dependsOn) {
			JobHandle localDependsOn = dependsOn;
			if(deleted.ActingClientsTransforms.IsCreated) {
				localDependsOn = this.HandleShaderIdsAndHideVolumesForUnpresented(isPresenting, ssm, time, deleted.ActingClientsTransforms, hideVolumes, localDependsOn);
				NativeList<Placeable> disabledSocketedTransforms = new NativeList<Placeable>(Allocator.TempJob);
				localDependsOn = ClientZoneJobs.UndoActingClientDeleteInTime.Create(deleted.ActingClientsTransforms, deleted.ActingClientsAssetToLayoutMapping, Placeables, ActiveLayouts, historyIds, disabledSocketedTransforms).Schedule(localDependsOn);
				// The scratch list is freed by a Dispose scheduled after the undo job.
				disabledSocketedTransforms.Dispose(localDependsOn);
			}
			if(deleted.OtherClientsLayouts.IsCreated) {
				localDependsOn = this.HandleShaderIdsAndHideVolumesForUnpresented(isPresenting, ssm, time, deleted.OtherClientsTransforms, hideVolumes, localDependsOn);
				localDependsOn = ClientZoneJobs.UndoOtherClientDelete.Create(deleted.OtherClientsTransforms, deleted.OtherClientsLayouts, UndoneDeletedTransforms, UndoneDeletedLayouts, historyIds).Schedule(localDependsOn);
			}

			return localDependsOn;
		}

		/// <summary>
		/// Deletes again what UndoDeleteInTime restored, skipping any part whose transforms are
		/// missing or empty. The second job depends on the first, or on nothing when the first was
		/// skipped, and default is returned when both are skipped.
		/// </summary>
		public JobHandle RedoDeleteInTime(DeletedSubsetOfAssets deleted, bool isPresenting) {
			JobHandle handle = default;

			if(deleted.ActingClientsTransforms.IsCreatedAndContainsElements()) {
				handle = ClientZoneJobs.RedoActingClientDeleteInTime.Create(deleted.ActingClientsTransforms, deleted.ActingClientsAssetToLayoutMapping, Placeables, ActiveLayouts).Schedule();
			}
			if(deleted.OtherClientsTransforms.IsCreatedAndContainsElements()) {
				handle = ClientZoneJobs.RedoOtherClientDelete.Create(deleted.OtherClientsTransforms, deleted.OtherClientsLayouts, UndoneDeletedTransforms, UndoneDeletedLayouts).Schedule(handle);
			}

			return handle;
		}

		/// <summary>
		/// Same structure as DeleteInTime, but layouts are matched by the selection's point in time
		/// and assets by intersection with the selection.
		/// </summary>
		public JobHandle DeleteIntersectingSelection(InactiveZoneData inactiveZoneData, Selection selection, bool useGlobalHistoryId, bool deletingFromActiveClient, NativeGreedyList<Placeable> deleted, NativeList<PlaceableLayout> deletedLayouts, NativeGreedyList<Placeable> deletedUndone, NativeList<PlaceableLayout> deletedUndoneLayouts, NativeIdGeneratorInt64 layoutIdGenerator, JobHandle dependsOn) {
			ClientZoneJobs.DeleteIntersectingLayoutPredicate matcher = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(selection.PointInTime, useGlobalHistoryId);
			ClientZoneJobs.DeleteIntersectingDeletePredicate deletePred = new ClientZoneJobs.DeleteIntersectingDeletePredicate(selection);

			if(deleted.IsCreated) {
				if(deletingFromActiveClient) {
					ForgetInactive(inactiveZoneData);
					NativeList<PlaceableLayout> disabledLayouts = new NativeList<PlaceableLayout>(Allocator.TempJob);
					dependsOn = ClientZoneJobs.ActingClientDeleteMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(Placeables, ActiveLayouts, deleted, deletedLayouts, layoutIdGenerator, disabledLayouts, matcher, deletePred).Schedule(dependsOn);
					dependsOn = disabledLayouts.Dispose(dependsOn);
				} else {
					dependsOn = ClientZoneJobs.DeleteOthersMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(Placeables, ActiveLayouts, deleted, deletedLayouts, layoutIdGenerator, matcher, deletePred).Schedule(dependsOn);
				}
			}

			if(deletedUndone.IsCreated) {
				dependsOn = ClientZoneJobs.DeleteOthersMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(UndoneDeletedTransforms, UndoneDeletedLayouts, deletedUndone, deletedUndoneLayouts, layoutIdGenerator, matcher, deletePred).Schedule(dependsOn);
			}

			return dependsOn;
		}

		/// <summary>
		/// Like DisableInTime: one job per pair, no dependencies, and two handles appended.
		/// </summary>
		public void DisableIntersectingSelection(Selection selection, bool useGlobalHistoryId, bool deletingFromActiveClient, uint disabledId, NativeList<JobHandle> jobHandles) {
			ClientZoneJobs.DeleteIntersectingLayoutPredicate matcher = new ClientZoneJobs.DeleteIntersectingLayoutPredicate(selection.PointInTime, useGlobalHistoryId);
			ClientZoneJobs.DeleteIntersectingDeletePredicate deletePred = new ClientZoneJobs.DeleteIntersectingDeletePredicate(selection);

			var job = ClientZoneJobs.DisableMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(Placeables, ActiveLayouts, disabledId, matcher, deletePred).Schedule();
			jobHandles.Add(ref job);

			job = ClientZoneJobs.DisableMatchingAssetsJob<ClientZoneJobs.DeleteIntersectingLayoutPredicate, ClientZoneJobs.DeleteIntersectingDeletePredicate>.Create(UndoneDeletedTransforms, UndoneDeletedLayouts, disabledId, matcher, deletePred).Schedule();
			jobHandles.Add(ref job);
		}

		/// <summary>
		/// Selection counterpart of UndoDeleteInTime, with the same order of steps; only the
		/// acting-client restore job differs.
		/// </summary>
		public JobHandle UndoDeleteMatching(HistoryIds historyIds, DeletedSubsetOfAssets deleted, bool isPresenting, ShaderStateManager ssm, float time, NativeList<HideVolume> hideVolumes, JobHandle dependsOn) {
			JobHandle localDependsOn = dependsOn;

			if(deleted.ActingClientsTransforms.IsCreated) {
				localDependsOn = this.HandleShaderIdsAndHideVolumesForUnpresented(isPresenting, ssm, time, deleted.ActingClientsTransforms, hideVolumes, localDependsOn);

				NativeList<Placeable> disabledSocketedTransforms = new NativeList<Placeable>(Allocator.TempJob);
				localDependsOn = ClientZoneJobs.UndoActingClientDeleteIntersected.Create(deleted.ActingClientsTransforms, deleted.ActingClientsAssetToLayoutMapping, Placeables, ActiveLayouts, historyIds, disabledSocketedTransforms).Schedule(localDependsOn);
				disabledSocketedTransforms.Dispose(localDependsOn);
			}

			if(deleted.OtherClientsTransforms.IsCreated) {
				localDependsOn = this.HandleShaderIdsAndHideVolumesForUnpresented(isPresenting, ssm, time, deleted.OtherClientsTransforms, hideVolumes, localDependsOn);
				localDependsOn = ClientZoneJobs.UndoOtherClientDelete.Create(deleted.OtherClientsTransforms, deleted.OtherClientsLayouts, UndoneDeletedTransforms, UndoneDeletedLayouts, historyIds).Schedule(localDependsOn);
			}

			return localDependsOn;
		}

		/// <summary>
		/// Fetches the shader storage from the manager and schedules the hide-volume job over the
		/// given assets after jobHandle, passing isPresenting and time through.
		/// </summary>
		JobHandle HandleShaderIdsAndHideVolumesForUnpresented(bool isPresenting, ShaderStateManager ssm, float time, NativeGreedyList<Placeable> assets, NativeList<HideVolume> hideVolumes, JobHandle jobHandle) {
			NativeArray<ShaderState> shaderStateStorage;
			NativeSharedInt shaderStateIdsStart;
			NativeFixedStack<int> shaderStateIds;
			ssm.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);

			jobHandle = ClientZoneJobs.ApplyHideVolumesJobForUnpresented.Create(
				assets,
				hideVolumes,
				time,
				isPresenting,
				shaderStateStorage
			).Schedule(jobHandle);
			return jobHandle;
		}

		public JobHandle RedoDeleteMatching(DeletedSubsetOfAssets deleted) {
			JobHandle handle = default;

			if(deleted.ActingClientsTransforms.IsCreatedAndContainsElements()) {
				handle = ClientZoneJobs.RedoActingClientDeleteIntersected.Create(deleted.ActingClientsTransforms, deleted.ActingClientsAssetToLayoutMapping, Placeables, ActiveLayouts).Schedule();
			}
			if(deleted.OtherClientsTransforms.IsCreatedAndContainsElements()) {
				handle = ClientZoneJobs.RedoOtherClientDelete.Create(deleted.OtherClientsTransforms, deleted.OtherClientsLayouts, UndoneDeletedTransforms, UndoneDeletedLayouts).Schedule(handle);
			}

			return handle;
		}

		/// <summary>
		/// Runs the highlight update on both pairs in parallel with no dependency. Both jobs
		/// receive the same shaderStateStorage, and their handles are combined.
		/// </summary>
		public JobHandle UpdateHighlight(Bounds searchBounds, Bounds newBounds, ShaderStateManager ssm, float time) {
			NativeArray<ShaderState> shaderStateStorage;
			NativeSharedInt shaderStateIdsStart;
			NativeFixedStack<int> shaderStateIds;
			ssm.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);

			return JobHandle.CombineDependencies(
				ClientZoneJobs.UpdateHighlightJob.Create(Placeables, searchBounds, newBounds, time, shaderStateStorage).Schedule(),
				ClientZoneJobs.UpdateHighlightJob.Create(UndoneDeletedTransforms, searchBounds, newBounds, time, shaderStateStorage).Schedule()
			);
		}

		/// <summary>
		/// Applies hide volumes to the live pair only, after dependsOn.
		/// </summary>
		public JobHandle ApplyHideVolumes(ShaderStateManager ssm, float time, NativeList<HideVolume> hideVolumes, JobHandle dependsOn) {
			NativeArray<ShaderState> shaderStateStorage;
			NativeSharedInt shaderStateIdsStart;
			NativeFixedStack<int> shaderStateIds;
			ssm.GetIdInternals(out shaderStateStorage, out shaderStateIdsStart, out shaderStateIds);

			return ClientZoneJobs.ApplyHideVolumesJob2.Create(
				Placeables,
				hideVolumes,
				time,
				shaderStateStorage
			).Schedule(dependsOn);
		}

		/// <summary>
		/// Surveys the active entries of the live pair tagged 0, then the undone-deleted pair
		/// tagged 1. The passes are chained because both append to results and to the dynamic and
		/// missing lists. The tags match the SecondaryIndex cases of the batch writers below.
		/// </summary>
		public JobHandle SurveyAssets(uint dataSetIndex, NativeList<AssetSurveyEntry> results, NativeList<DynamicPlaceableRoot> dynamicPlaceables, NativeList<NGuid> dynamicPlaceableIds, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<NGuid> missingPlaceables, JobHandle dependsOn) {
			dependsOn = ClientZoneJobs.SurveyAssets.Create(dataSetIndex, Placeables.ActiveAsArray(), ActiveLayouts, results, dynamicPlaceables, dynamicPlaceableIds, placeableInfoMap, missingPlaceables, 0).Schedule(dependsOn);
			dependsOn = ClientZoneJobs.SurveyAssets.Create(dataSetIndex, UndoneDeletedTransforms.ActiveAsArray(), UndoneDeletedLayouts, results, dynamicPlaceables, dynamicPlaceableIds, placeableInfoMap, missingPlaceables, 1).Schedule(dependsOn);
			return dependsOn;
		}

		/// <summary>
		/// Chained for the same reason: both passes append rigid bodies to results.
		/// </summary>
		public JobHandle WriteStaticColliders(NativeHashMap<NGuid, BlobView<PlaceableData>> tiles, NativeList<Unity.Physics.PhysicsBlobReference<Unity.Physics.Collider>> tileColliders, NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap, NativeList<PlaceableAssetCollider> placeableAssetColliders, NativeList<Unity.Physics.RigidBody> results, JobHandle dependsOn) {
			dependsOn = ClientZoneJobs.BatchStaticColliders.Create(tiles, tileColliders, placeableInfoMap, placeableAssetColliders, Placeables.ActiveAsArray(), ActiveLayouts, results).Schedule(dependsOn);
			dependsOn = ClientZoneJobs.BatchStaticColliders.Create(tiles, tileColliders, placeableInfoMap, placeableAssetColliders, UndoneDeletedTransforms.ActiveAsArray(), UndoneDeletedLayouts, results).Schedule(dependsOn);
			return dependsOn;
		}
		public JobHandle WriteAssetBatchDataUnsafely(NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
			DataSetIndex dataSetIndex,
			NGuid placeableId,
			LayoutSubsection layoutsContainingPlaceable,
			int meshRendererIndex,
			int subAssetCount,
			NativeList<PlaceableLocalAssetData> placeableAssetInfo,
			NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
			NativeArray<ShaderState> shaderState,
			int outputStartOffset,
			NativeList<TsBatchInfo> tsBatches,
			int tsBatchInfoIndex,
			NativeArray<IntPtr> matricesPtrArr,
			NativeArray<PlaceableGpuIdentifier> identifiers,
			NativeArray<Bounds> bounds,
			NativeArray<ushort> volumeMasks,
			JobHandle dependsOn) {
			// SecondaryIndex picks the pair, 0 for live and 1 for undone-deleted, as tagged by
			// SurveyAssets. Any other value throws before anything is scheduled.
			switch(dataSetIndex.SecondaryIndex) {
				case 0: // Zone
					return ClientZoneJobs.WriteAssetsToBatch.ForZoneJob.Create(placeables, placeableId, layoutsContainingPlaceable, meshRendererIndex, subAssetCount, Placeables.ActiveAsArray(), ActiveLayouts, placeableAssetInfo, placeableInfoMap, shaderState, outputStartOffset, tsBatches, tsBatchInfoIndex, matricesPtrArr, identifiers, bounds,
					 volumeMasks).Schedule(dependsOn);
				case 1:
					return ClientZoneJobs.WriteAssetsToBatch.ForZoneJob.Create(placeables, placeableId, layoutsContainingPlaceable, meshRendererIndex, subAssetCount, UndoneDeletedTransforms.ActiveAsArray(), UndoneDeletedLayouts, placeableAssetInfo, placeableInfoMap, shaderState, outputStartOffset, tsBatches, tsBatchInfoIndex, matricesPtrArr, identifiers, bounds,
					 volumeMasks).Schedule(dependsOn);
				default: throw new Exception($"Invalid subIndex {dataSetIndex.SecondaryIndex}");
			}
		}

		public JobHandle WriteStaticLightsToBatch(
			DataSetIndex dataSetIndex,
			NativeList<PlaceableLocalAssetData> placeableAssetInfo,
			NativeHashMap<NGuid, PlaceableLoadState> placeableInfoMap,
			NativeHashMap<NGuid, int> placeablesWithLights,
			NativeHashMap<NGuid, BlobView<PlaceableData>> placeableDb,
			int gpuLightOffset,
			NativeList<PlaceableLightManager.LightSet.LightLayout> localLightLayouts,
			PlaceableLightManager.LightSet lightSet,
			NativeArray<ShaderState> shaderState,
			JobHandle dependsOn) {
			// Same pair selection as WriteAssetBatchDataUnsafely, here for static lights.
			switch(dataSetIndex.SecondaryIndex) {
				case 0: // Zone
					return ClientZoneJobs.WriteStaticLightsToBatch.Create(Placeables.ActiveAsArray(), ActiveLayouts, placeableAssetInfo, placeableInfoMap, placeablesWithLights, placeableDb, gpuLightOffset, localLightLayouts, lightSet, shaderState).Schedule(dependsOn);
				case 1:
					return ClientZoneJobs.WriteStaticLightsToBatch.Create(UndoneDeletedTransforms.ActiveAsArray(), UndoneDeletedLayouts, placeableAssetInfo, placeableInfoMap, placeablesWithLights, placeableDb, gpuLightOffset, localLightLayouts, lightSet, shaderState).Schedule(dependsOn);
				default: throw new Exception($"Invalid subIndex {dataSetIndex.SecondaryIndex}");
			}
		}

		/// <summary>
		/// Counts the active entries of both pairs. Assets of undone adds, which sit past
		/// Placeables.ActiveLength, are not included.
		/// </summary>
		public int SlowGetAssetCount() {
			return UndoneDeletedTransforms.ActiveLength + Placeables.ActiveLength;
		}
	}
}

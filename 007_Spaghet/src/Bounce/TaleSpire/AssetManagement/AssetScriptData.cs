/*
 * Defines the blittable records that a placeable, creature morph or music track is packed into
 * through a Builder, plus small index structs that address slices of native arrays held elsewhere.
 * PlaceableDataV0.Construct is the main path. It packs the name, icon and asset loader records. It
 * then compiles the optional state machine graph and lays out a per-state lookup into flat,
 * parallel arrays of pending script ids and AssetScriptIndex slots; each slot starts Pending and
 * is later completed or marked failed. AssetsDataView.Index, PlaceableCollidersIndex and
 * AssetCollidersIndex each pack a 24-bit base and an 8-bit count into one int and hand out
 * sub-views of the arrays they are given.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using BSR;
using Bounce.Unmanaged;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Runtime;
using UnityEngine;
using Bounce.UnsafeViews;
using Bounce.BlobAssets;
using TaleSpire.ContentManagement;
using Bounce.ManagedCollections;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using Convert = System.Convert;
using Collider = Unity.Physics.Collider;

namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// Tracks Asset to Script relationships using indexes.
    /// 
    /// If a script has compilation errors or is empty, we change its status to Failed.
    ///    This means no further processing needs to be done on this index in the AssetManager.
    /// 
    /// If the script succeeds compile, its index is calculated and set.
    ///    This means APPLY for this script can be run in the AssetManager.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public struct AssetScriptIndex
    {
        /// <summary>
        /// Copied from the PendingAssetScriptId when the entry is built and never changed
        /// afterwards.
        /// </summary>
        public readonly byte AssetIndex;
        private byte _scriptIndex;
        private SearchStatus _searchStatus;
        /// <summary>
        /// Padding byte that fills out the four bytes the layout attribute declares; it is always
        /// zero.
        /// </summary>
        private readonly byte UNUSED;

        public byte ScriptIndex => _scriptIndex;
        public SearchStatus Status => _searchStatus;

        /// <summary>
        /// Only an entry whose script was found holds a script index that can be used.
        /// </summary>
        public bool IsCreated => _searchStatus == SearchStatus.Success;

        /// <summary>
        /// New entries start Pending with script index 0, which carries no meaning until
        /// CompleteScriptIndex sets Success.
        /// </summary>
        public AssetScriptIndex(byte assetIndex)
        {
            AssetIndex = assetIndex;
            _scriptIndex = 0;
            _searchStatus = SearchStatus.Pending;
            UNUSED = 0;
        }

        /// <summary>
        /// Records the resolved script and moves to Success in one step. As this is a mutable
        /// struct, this method and MarkFailed change only the instance they are called on. Calling
        /// them on a copy leaves the stored array element unchanged.
        /// </summary>
        public void CompleteScriptIndex(byte scriptIndex)
        {
            _scriptIndex = scriptIndex;
            _searchStatus = SearchStatus.Success;
        }

        /// <summary>
        /// Leaves the script index as it was; IsCreated reports false from now on.
        /// </summary>
        public void MarkFailed() => _searchStatus = SearchStatus.Failed;

        /// <summary>
        /// Stored in one byte so the status fits the four-byte layout.
        /// </summary>
        public enum SearchStatus : byte
        {
            Pending,
            Success,
            Failed
        }
    }

    /// <summary>
    /// One script reference collected for a state before resolution. Construct splits it: ScriptId
    /// goes into the pending id array and AssetIndex into a new AssetScriptIndex at the same slot.
    /// </summary>
    public readonly struct PendingAssetScriptId
    {
        public readonly byte AssetIndex;
        public readonly NGuid ScriptId;

        public PendingAssetScriptId(byte assetIndex, NGuid scriptId)
        {
            AssetIndex = assetIndex;
            ScriptId = scriptId;
        }
    }

    /// <summary>
    /// A state's run of consecutive slots in the script id and index arrays. States with no scripts
    /// get Start of ushort.MaxValue and Count 0.
    /// </summary>
    public readonly struct AssetScriptSet
    {
        public readonly ushort Start;
        public readonly byte Count;

        public AssetScriptSet(ushort startIndex, byte count)
        {
            Start = startIndex;
            Count = count;
        }
    }

    /// <summary>
    /// Read-only window of Length entries starting at a base offset in a NativeArray passed in. As
    /// a ref struct it cannot live on the heap, so it is rebuilt from an Index whenever it is
    /// needed.
    /// </summary>
    public readonly ref struct AssetsDataView
    {
        public readonly int Length;

        private readonly NativeArray<PlaceableLocalAssetData> _boardObjectAssetInfo;
        private readonly int _baseIndex;

        public PlaceableLocalAssetData this[int index]
        {
            get
            {
                // Checks against the view's own Length rather than the backing array, so index 0
                // maps to _baseIndex and reads past the window are rejected.
                if (index < 0
                    || index >= Length)
                    throw new IndexOutOfRangeException($"Index {index} is out of range Length {Length}");

                return _boardObjectAssetInfo[_baseIndex + index];
            }
        }
        /// <summary>
        /// Private, so views can only be made through Index.GetView.
        /// </summary>
        private AssetsDataView(NativeArray<PlaceableLocalAssetData> boardObjectAssetInfo, int index, int count)
        {
            _boardObjectAssetInfo = boardObjectAssetInfo;
            _baseIndex = index;
            Length = count;
        }

        public Enumerator GetEnumerator() => new Enumerator(this);

        /// <summary>
        /// Walks the view's entries in order, through the bounds-checked indexer.
        /// </summary>
        public ref struct Enumerator
        {
            private readonly AssetsDataView _view;
            private int _index;

            public Enumerator(AssetsDataView view)
            {
                _view = view;
                // Starts before the first entry because MoveNext increments before testing; a view
                // of Length 0 yields nothing.
                _index = -1;
            }

            public bool MoveNext() => ++_index < _view.Length;

            public PlaceableLocalAssetData Current => _view[_index];
        }

        /// <summary>
        /// Packs the view's base into the low 24 bits and its count into the high 8 bits of one
        /// int. For base 1000 and count 3 the stored value is (3 &lt;&lt; 24) | 1000 = 50332648,
        /// which reads back as BaseIndex 1000 and Count 3.
        /// </summary>
        public readonly struct Index
        {
            private readonly int _baseIndexAndCount;

            public int BaseIndex => _baseIndexAndCount & 0x00ffffff;
            public int Count => _baseIndexAndCount >> 24;

            public Index(int baseIndex, int count)
            {
                // Bases must be below 16777216 and counts below 256, or the two fields would
                // overlap.
                BDebug.AssertHard(baseIndex < 1 << 24);
                BDebug.AssertHard(count < 1 << 8);
                _baseIndexAndCount = (count << 24) | baseIndex;
            }

            /// <summary>
            /// No length check happens here; the resulting view only checks indices against Count.
            /// </summary>
            public AssetsDataView GetView(NativeArray<PlaceableLocalAssetData> boardObjectAssetInfo)
            {
                return new AssetsDataView(boardObjectAssetInfo, BaseIndex, Count);
            }
        }
    }

    /// <summary>
    /// Per-asset placement relative to its placeable, plus a view of the asset's packed resources.
    /// </summary>
    public readonly struct PlaceableLocalAssetData
    {
        private readonly BlobView<TsAssetResources.Packed> _resources;

        public ref TsAssetResources.Packed Resources => ref _resources.Value;

        /// <summary>
        /// Set only by the constructor, so a default instance reads false and marks an empty slot.
        /// </summary>
        public readonly bool IsCreated;
        public readonly float3 PlaceableLocalPosition;
        public readonly quaternion PlaceableLocalRotation;
        public readonly float3 PlaceableLocalScale;

        /// <summary>
        /// Rotation and position only; scale is dropped, so use CalcPlaceableLocalTransform when
        /// scale matters.
        /// </summary>
        public RigidTransform PlaceableLocalRigidTransform => new RigidTransform(PlaceableLocalRotation, PlaceableLocalPosition);

        public PlaceableLocalAssetData(float3 placeableLocalPosition, quaternion placeableLocalRotation, float3 placeableLocalScale, BlobView<TsAssetResources.Packed> resources)
        {
            IsCreated = true;
            
            PlaceableLocalPosition = placeableLocalPosition;
            PlaceableLocalRotation = placeableLocalRotation;
            PlaceableLocalScale = placeableLocalScale;
            
            _resources = resources;
        }

        /// <summary>
        /// Builds a Unity TRS matrix and converts it to a float4x4; unlike the rigid transform,
        /// this includes scale.
        /// </summary>
        public float4x4 CalcPlaceableLocalTransform() =>
            Matrix4x4.TRS(PlaceableLocalPosition, PlaceableLocalRotation, PlaceableLocalScale);
    }

    /// <summary>
    /// Immutable: the registered flag changes only by making a new value through ToRegistered.
    /// </summary>
    public readonly struct PlaceableLoadState
    {
        public readonly AssetsDataView.Index Index;
        public readonly bool IsRegistered;

        /// <summary>
        /// New load states always start unregistered; the Index constructor's asserts apply to the
        /// given base and count.
        /// </summary>
        public PlaceableLoadState(int indexBaseIndex, int indexCount)
            : this(new AssetsDataView.Index(indexBaseIndex, indexCount), isRegistered: false)
        { }

        private PlaceableLoadState(AssetsDataView.Index index, bool isRegistered)
        {
            Index = index;
            IsRegistered = isRegistered;
        }

        /// <summary>
        /// Keeps the same Index and only sets IsRegistered, so the caller must store the returned
        /// copy.
        /// </summary>
        public PlaceableLoadState ToRegistered()
            => new PlaceableLoadState(Index, true);
    }

    // a convenience class for loading assets
    public class ContentLoaderData
    {
        public readonly ContentAddress ContentAddress;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly Vector3 Scale;

        public ContentLoaderData(
            ContentAddress contentAddress,
            Vector3 position,
            Quaternion rotation,
            Vector3 scale)
        {
            ContentAddress = contentAddress;
            Position = position;
            Rotation = rotation;
            Scale = scale;
        }

        /// <summary>
        /// Allocates the packed record behind the pointer first, then fills it through the by-ref
        /// overload.
        /// </summary>
        public void Pack<T>(ref Builder<T> builder, ref Ptr<Packed> packed) where T : unmanaged
        {
            ref var temp = ref builder.Allocate(ref packed);
            Pack(ref builder, ref temp);
        }

        public void Pack<T>(ref Builder<T> builder, ref Packed packed) where T : unmanaged
        {
            packed.Position = Position;
            packed.Rotation = Rotation;
            packed.Scale = Scale;
            // Only the address goes through the builder; the transform fields are plain copies.
            ContentAddress.Pack(ref builder, ref packed.Address);
        }

        /// <summary>
        /// Copies one packed record into another builder without needing a managed
        /// ContentLoaderData.
        /// </summary>
        public static void ConstructClone<T>(ref Builder<T> builder, ref Packed dstElem, ref Packed srcElem) where T : unmanaged
        {
            dstElem.Position = srcElem.Position;
            dstElem.Rotation = srcElem.Rotation;
            dstElem.Scale = srcElem.Scale;

            // The destination address starts from the source content reference alone; its pack id
            // is then cloned into the target builder on the next line.
            dstElem.Address = ContentAddress.Packed.CreateIncomplete(srcElem.Address.ContentRef);
            ContentAddress.Packed.SemiInternedPackId.ConstructClone(ref builder, ref dstElem.Address.PackId, ref srcElem.Address.PackId);
        }

        public struct Packed
        {
            public ContentAddress.Packed Address;
            public float3 Position;
            public quaternion Rotation;
            public float3 Scale;
        }
    }

    /// <summary>
    /// Packs a named ordering tag: Name becomes a builder string and Order is copied as is.
    /// </summary>
    public class DbGroupTag
    {
        public string Name;
        public int Order;
        public void Pack<V>(ref Builder<V> builder, ref Packed packed) where V : unmanaged
        {
            builder.Pack(ref packed.Name, Name);
            packed.Order = Order;
        }

        public struct Packed
        {
            public BSR.String Name;
            public int Order;
        }
    }

    /// <summary>
    /// Packed creature form. Construct takes the name either as a managed string or as an already
    /// packed string; both overloads then share ConstructCommon.
    /// </summary>
    public struct MorphDataV0
    {
        public ContentGuid Id;
        public BSR.String Name;
        public Ptr<ContentAddress.Packed> IconAddress;
        public Ptr<ContentLoaderData.Packed> ModelAsset;

        public float3 HeadPos;
        public float3 TorchPos;
        public float3 SpellPos;
        public float3 HitPos;

        // These are on board radius of the creature
        public float BaseRadius;

        // This is for the vertical height check
        public float Height;

        public float DefaultScale;
        public Bounds CreatureBounds;

        public static void Construct<V>(ref Builder<V> builder, ref MorphDataV0 morph, ContentGuid id, string name, ContentAddress iconAddress, ContentLoaderData modelLoaderData, float3 headPos, float3 torchPos, float3 spellPos, float3 hitPos, float baseRadius, float height, float defaultScale, Bounds creatureBounds) where V : unmanaged
        {
            builder.Pack(ref morph.Name, name);   

            ConstructCommon(ref builder, ref morph, iconAddress, id, modelLoaderData, headPos, torchPos, spellPos, hitPos, baseRadius, height, defaultScale, creatureBounds);
        }

        public static void Construct<V>(ref Builder<V> builder, ref MorphDataV0 morph, ContentGuid id, ref BSR.String name, ContentAddress iconAddress, ContentLoaderData modelLoaderData, float3 headPos, float3 torchPos, float3 spellPos, float3 hitPos, float baseRadius, float height, float defaultScale, Bounds creatureBounds) where V : unmanaged
        {
            builder.Pack(ref morph.Name, ref name);    

            ConstructCommon(ref builder, ref morph, iconAddress, id, modelLoaderData, headPos, torchPos, spellPos, hitPos, baseRadius, height, defaultScale, creatureBounds);
        }

        /// <summary>
        /// Packs the icon address and the model loader data into new allocations, then copies the
        /// positions, radius, height, scale and bounds.
        /// </summary>
        private static void ConstructCommon<V>(ref Builder<V> builder, ref MorphDataV0 morph, ContentAddress iconAddress, ContentGuid id, ContentLoaderData modelLoaderData, float3 headPos, float3 torchPos, float3 spellPos, float3 hitPos, float baseRadius, float height, float defaultScale, Bounds creatureBounds) where V : unmanaged
        {
            morph.Id = id;
            iconAddress.Pack(ref builder, ref morph.IconAddress);
            modelLoaderData.Pack(ref builder, ref morph.ModelAsset);

            morph.HeadPos = headPos;
            morph.TorchPos = torchPos;
            morph.SpellPos = spellPos;
            morph.BaseRadius = baseRadius;
            morph.HitPos = hitPos;

            morph.Height = height;

            morph.DefaultScale = defaultScale;
            morph.CreatureBounds = creatureBounds;
        }

        /// <summary>
        /// Deep copy into another builder: the name, icon address and model record are re-packed
        /// into the destination, and the plain value fields are copied.
        /// </summary>
        public static void ConstructClone<V>(ref Builder<V> builder, ref MorphDataV0 dstMorph, ref MorphDataV0 srcMorph) where V : unmanaged
        {
            dstMorph.Id = srcMorph.Id;
            builder.Pack(ref dstMorph.Name, ref srcMorph.Name);

   
            // The icon address is rebuilt by turning the packed address into a URI and parsing it
            // back into a managed ContentAddress; any result other than Success trips a hard
            // assert.
            var iconStr = srcMorph.IconAddress.GetValue().ToUri();
            var iconResult = ContentAddress.Utils.TryParseContentUri(iconStr, out var addr);
            BDebug.AssertHard(iconResult == ContentAddress.ParseResult.Success);
            addr.Pack(ref builder, ref dstMorph.IconAddress);

            ref var srcLoaderPacked = ref srcMorph.ModelAsset.GetValue();
            // The model loader record is allocated in the destination and filled by
            // ContentLoaderData.ConstructClone.
            ref var dstLoaderPacked = ref builder.Allocate(ref dstMorph.ModelAsset);
            ContentLoaderData.ConstructClone(ref builder, ref dstLoaderPacked, ref srcLoaderPacked);

            dstMorph.HeadPos = srcMorph.HeadPos;
            dstMorph.TorchPos = srcMorph.TorchPos;
            dstMorph.SpellPos = srcMorph.SpellPos;
            dstMorph.BaseRadius = srcMorph.BaseRadius;
            dstMorph.HitPos = srcMorph.HitPos;
            dstMorph.Height = srcMorph.Height;
            dstMorph.DefaultScale = srcMorph.DefaultScale;
            dstMorph.CreatureBounds = srcMorph.CreatureBounds;
        }
    }

    /// <summary>
    /// Packed music or ambient track with its name, description, tags and clip address.
    /// </summary>
    public struct MusicDataV0
    {
        public enum MusicKind : byte
        {
            Music,
            Ambient,
        }
        public ContentGuid Id;
        public BSR.String Name;
        public BSR.String Description;
        public Array<BSR.String> Tags;
        public ContentAddress.Packed Address;
        public MusicKind Kind;
        public static void Construct<V>(ContentGuid id, ref Builder<V> builder, ref MusicDataV0 packed, ContentAddress clipAddress, string name, string description, string[] tags, MusicKind kind) where V : unmanaged
        {
            packed.Id = id;
            builder.Pack(ref packed.Name, name);
            builder.Pack(ref packed.Description, description);
            builder.Pack(ref packed.Tags, tags);
            clipAddress.Pack(ref builder, ref packed.Address);
            packed.Kind = kind;
        }
    }

    /// <summary>
    /// Packed placeable. StateToScriptsLookup has one AssetScriptSet per compiled state, and each
    /// set points into the parallel PendingStateMachineTargetScriptIds and
    /// StateMachineTargetScriptIndices arrays.
    /// </summary>
    public struct PlaceableDataV0
    {
        public BSR.String Name;
        public ContentGuid Id;
        public PlaceableKind Kind;
        public Ptr<ContentAddress.Packed> IconAddress;
        public int OrientationOffset;

        public Array<ContentLoaderData.Packed> Assets;
        public Array<Bounds> Colliders;
        public Array<UnityEngine.Vector3> AttachmentPoints;

        public Bounds ColliderBoundsBound;
        public Bounds TotalVisualBounds;

        public Ptr<StateMachineScript> StateMachineScript;
        public Array<AssetScriptSet> StateToScriptsLookup;
        public Array<AssetScriptIndex> StateMachineTargetScriptIndices;
        public Array<NGuid> PendingStateMachineTargetScriptIds; // this is only the ids for resolution stage

        public PlaceableCollidersIndex ColliderIndex;

        public AssetCollidersIndex AssetCollidersIndex;

        public PlaceableLoadState PlaceableLoadState;

        /// <summary>
        /// All three report false when no script record was allocated.
        /// </summary>
        public bool HasStateMachineScript => StateMachineScript.IsValid && StateMachineScript.GetValue().HasStateMachineScript;
        public bool HasSpaghetScripts => StateMachineScript.IsValid && StateMachineScript.GetValue().HasSpaghetScripts;
        public bool IgnoreStateMachineAndAlwaysRunAllAssetScripts => StateMachineScript.IsValid && StateMachineScript.GetValue().IgnoreAndAlwaysRunAllAssetScripts;

        /// <summary>
        /// Allocates a script record with no menus and a default hash. Its compiled part runs every
        /// asset script when the flag is set and is empty otherwise.
        /// </summary>
        public static void ConstructEmptyScript<V>(ref Builder<V> builder, ref PlaceableDataV0 placeable,
            bool ignoreStateMachineAndAlwaysRunAllAssetScripts)
            where V : unmanaged
        {
            ref var script = ref builder.Allocate(ref placeable.StateMachineScript);
            if (ignoreStateMachineAndAlwaysRunAllAssetScripts)
            {
                CompileResults.ConstructRunAll(ref builder, ref script.Compiled);
            }
            else
            {
                CompileResults.ConstructEmpty(ref builder, ref script.Compiled);
            }
            // Menus get a zero-length allocation, so the array exists but is empty.
            builder.Allocate(ref script.Menus, 0);
            script.ScriptHash = default;
        }

        /// <summary>
        /// Reduces the script record to three flags. With the run-all flag, hasScripts and
        /// runAllAssetScripts are true and hasStateMachine is false. Without it but with compiled
        /// instructions, hasScripts and hasStateMachine are true. With no record, or in neither
        /// case, all three are false.
        /// </summary>
        public void GetScriptAvailability(out bool hasScripts, out bool hasStateMachine, out bool runAllAssetScripts)
        {
            if (StateMachineScript.IsValid)
            {
                ref var script = ref StateMachineScript.GetValue();
                var ignoreStateMachine = script.IgnoreAndAlwaysRunAllAssetScripts;
                if (ignoreStateMachine || script.Compiled.Instructions.Length > 0)
                {
                    hasStateMachine = !ignoreStateMachine;
                    runAllAssetScripts = ignoreStateMachine;
                    hasScripts = true;
                }
                else
                {
                    hasScripts = false;
                    hasStateMachine = false;
                    runAllAssetScripts = false;
                }
            }
            else
            {
                hasScripts = false;
                hasStateMachine = false;
                runAllAssetScripts = false;
            }
        }

        public static void Construct<V>(
            ref Builder<V> builder,
            ref PlaceableDataV0 placeable,
            ContentGuid contentId,
            string name,
            ContentAddress iconAddress,
            PlaceableKind kind,
            int orientationOffset,
            Bounds totalVisualBounds,
            Bounds colliderBoundsBound,
            Bounds[] colliders,
            Vector3[] attachmentPoints,
            ContentLoaderData[] assets,
            StateMachineGraph smGraph,
            Dictionary<StateNode, List<PendingAssetScriptId>> stateToAssetScriptMap,
            Dictionary<string, StartStateActions> stateStartActions,
            Dictionary<string, string> tokenOverrides,
            bool ignoreStateMachineAndAlwaysRunAllAssetScripts) where V : unmanaged
        {
            // Checked before anything is packed, so an Unknown kind writes nothing.
            if (kind == PlaceableKind.Unknown)
                throw new Exception(@"Cannot construct placeable of Unknown kind");

            builder.Pack(ref placeable.Name, name);

            iconAddress.Pack(ref builder, ref placeable.IconAddress);
            placeable.Id = contentId;
            placeable.Kind = kind;
            placeable.OrientationOffset = orientationOffset;
            placeable.TotalVisualBounds = totalVisualBounds;
            placeable.ColliderBoundsBound = colliderBoundsBound;

            // Collider indices are not built here; this field starts as default.
            placeable.ColliderIndex = default;

            builder.Pack(ref placeable.Colliders, colliders);
            builder.Pack(ref placeable.AttachmentPoints, attachmentPoints);

            // One packed loader record per asset, in the same order as the assets array.
            var assetsPacked = builder.Allocate(ref placeable.Assets, assets.Length);
            for (int i = 0; i < assets.Length; i++)
            {
                var assetData = assets[i];
                assetData.Pack(ref builder, ref assetsPacked.ElementRef(i));
            }

            // Without a graph there is no state lookup; only an empty pending id array and an
            // empty or run-all script are packed.
            if (smGraph == null)
            {
                builder.Allocate(ref placeable.PendingStateMachineTargetScriptIds, 0);
                ConstructEmptyScript(ref builder, ref placeable, ignoreStateMachineAndAlwaysRunAllAssetScripts);
            }
            else
            {
                var compiler = new StateMachineGraphProcessor(smGraph);
                // Compile returns the script, its menus and the states in order; states[i]
                // corresponds to StateToScriptsLookup[i].
                var (compiledScript, menus, states) = compiler.Compile(stateStartActions);

                if (compiledScript == null)
                {
                    // When compilation yields no script, the record is packed empty with the
                    // run-all flag passed as false, and the per-state arrays are not allocated.
                    ConstructEmptyScript(ref builder, ref placeable, false);
                }
                else
                {
                    // The lookup has one entry per state; the id and index arrays have one slot
                    // for each script found, and at least one per state.
                    int totalScriptCount = 0;
                    // This first pass only counts, so the arrays can be allocated at their final
                    // size before any slot is written. Missing or null entries count as zero.
                    for (int i = 0; i < states.Length; i++)
                        if (stateToAssetScriptMap.TryGetValue(states[i], out var stateScripts) && stateScripts != null)
                            totalScriptCount += stateScripts.Count;
                    var assetScriptSets = builder.Allocate(ref placeable.StateToScriptsLookup, states.Length);
                    // For three states holding 2, 0 and 1 scripts, the total is 3 and slotCount is
                    // max(3, 3) = 3. With four states and a single script it would be 4, leaving
                    // slots unused.
                    var slotCount = math.max(states.Length, totalScriptCount);
                    var pendingStateMachineTargetIdsPacked = builder.Allocate(ref placeable.PendingStateMachineTargetScriptIds, slotCount);
                    var stateMachineTargetScriptIndicesPacked = builder.Allocate(ref placeable.StateMachineTargetScriptIndices, slotCount);

                    // A running slot counter shared by all states, so each state's scripts occupy
                    // the slots right after the previous state's.
                    ushort scriptIndex = 0;
                    for (int i = 0; i < states.Length; i++)
                    {
                        if (stateToAssetScriptMap.TryGetValue(states[i], out var scripts) && scripts != null && scripts.Count > 0)
                        {
                            // Throws OverflowException if a state has more than 255 scripts, since
                            // a set's count is a byte.
                            var count = Convert.ToByte(scripts.Count);
                            // Continuing the example, the sets become (0, 2), (ushort.MaxValue, 0)
                            // and (2, 1).
                            assetScriptSets[i] = new AssetScriptSet(scriptIndex, count);
                            for (int j = 0; j < count; j++)
                            {
                                var pendingAssetScriptId = scripts[j];
                                pendingStateMachineTargetIdsPacked[scriptIndex] = pendingAssetScriptId.ScriptId;
                                // The index entry starts Pending and holds only the asset index;
                                // its script id sits at the same slot of the parallel array.
                                stateMachineTargetScriptIndicesPacked[scriptIndex] = new AssetScriptIndex(pendingAssetScriptId.AssetIndex);
                                ++scriptIndex;
                            }
                        }
                        else
                        {
                            // States without scripts get a sentinel start and a zero count, so
                            // they reserve no slots.
                            assetScriptSets[i] = new AssetScriptSet(ushort.MaxValue, 0);
                            continue;
                        }
                    }

                    // The script record is allocated only after the lookup arrays, and the
                    // compiled code is packed into it first.
                    ref var scriptBlob = ref builder.Allocate(ref placeable.StateMachineScript);
                    compiledScript.Pack(ref builder, ref scriptBlob.Compiled);

                    // A temporary id source shared by every menu of this placeable and disposed
                    // when the enclosing block ends.
                    using var idGenerator = new NativeIdGeneratorInt64(Allocator.Temp);
                    var menusPacked = builder.Allocate(ref scriptBlob.Menus, menus.Length);
                    for (int i = 0; i < menus.Length; i++)
                    {
                        var menu = menus[i];
                        // Each menu receives the token overrides and the shared id generator.
                        menu.Pack(ref builder, ref menusPacked.ElementRef(i), tokenOverrides, idGenerator);
                    }

                    // The hash is computed from the compiled script alone, not from the menus.
                    scriptBlob.ScriptHash = ScriptHash.HashSpaghetScript(compiledScript);
                }
            }
        }
    }


    /// <summary>
    /// Slice of a collider array for one placeable, using the same 24-bit base and 8-bit count
    /// packing as AssetsDataView.Index.
    /// </summary>
    public struct PlaceableCollidersIndex
    {
        private readonly int _baseIndexAndCount;

        public int BaseIndex => _baseIndexAndCount & 0x00ffffff;
        public int Count => _baseIndexAndCount >> 24;

        public PlaceableCollidersIndex(int baseIndex, byte count)
        {
            // Only the base is range-checked here; the count is already limited by its byte type.
            BDebug.AssertHard(baseIndex >= 0 && baseIndex < 1 << 24);
            _baseIndexAndCount = (count << 24) | baseIndex;
        }

        public NativeArray<PhysicsBlobReference<Collider>> GetView(NativeArray<PhysicsBlobReference<Collider>> placeableColliders)
        {
            // A base at or past the end of the array yields a default, not-created array instead
            // of throwing.
            if (placeableColliders.Length <= BaseIndex)
                return default;

            return placeableColliders.GetSubArray(BaseIndex, Count);
        }
    }

    /// <summary>
    /// Addresses a placeable's asset colliders within one array. Static colliders occupy two runs
    /// of StaticCount entries, the second used for props, and the dynamic runs follow directly
    /// after them.
    /// </summary>
    public struct AssetCollidersIndex
    {
        private readonly int _staticBaseIndexAndCount;
        private readonly int _dynamicBaseIndexAndCount;

        public int StaticBaseIndex => _staticBaseIndexAndCount & 0x00ffffff;
        public int StaticCount => _staticBaseIndexAndCount >> 24;
        public int DynamicBaseIndex => _dynamicBaseIndexAndCount & 0x00ffffff;
        public int DynamicCount => _dynamicBaseIndexAndCount >> 24;

        public AssetCollidersIndex(int staticBaseIndex, byte staticCount, byte dynamicCount)
        {
            BDebug.AssertHard(staticBaseIndex >= 0 && staticBaseIndex < 1 << 24);
            _staticBaseIndexAndCount = (staticCount << 24) | staticBaseIndex;

            // Dynamics start after both static runs. For staticBaseIndex 10 and staticCount 3,
            // dynamics start at 16, and GetViewOfStatics covers 10..12 or, for props, 13..15.
            var dynamicIndex = staticBaseIndex + (staticCount * 2);
            BDebug.AssertHard(dynamicIndex >= 0 && dynamicIndex < 1 << 24);
            _dynamicBaseIndexAndCount = (dynamicCount << 24) | dynamicIndex;
        }

        public NativeArray<PlaceableAssetCollider> GetViewOfStatics(NativeArray<PlaceableAssetCollider> assetColliders, bool forProp)
        {
            var count = StaticCount;
            var baseIndex = forProp ? StaticBaseIndex + count : StaticBaseIndex;
            // Only the start is checked; a base past the end yields a default array.
            if (assetColliders.Length <= baseIndex)
                return default;

            return assetColliders.GetSubArray(baseIndex, count);
        }

        public NativeArray<PlaceableAssetCollider> GetViewOfDynamics(NativeArray<PlaceableAssetCollider> assetColliders, bool forProp)
        {
            var count = DynamicCount;
            // Same two-run scheme as the statics: the prop run of dynamics begins DynamicCount
            // entries after DynamicBaseIndex.
            var baseIndex = forProp ? DynamicBaseIndex + count : DynamicBaseIndex;

            if (assetColliders.Length <= baseIndex)
                return default;

            return assetColliders.GetSubArray(baseIndex, count);
        }
    }

    /// <summary>
    /// Pairs a collider with an optional hidden variant and stores its mass properties.
    /// </summary>
    public readonly struct PlaceableAssetCollider
    {
        public readonly PhysicsBlobReference<Collider> DefaultCollider;
        public readonly PhysicsBlobReference<Collider> HiddenCollider;
        public readonly MassProperties MassProperties;

        public PlaceableAssetCollider(PhysicsBlobReference<Collider> defaultCollider, PhysicsBlobReference<Collider> hiddenCollider = default)
        {
            DefaultCollider = defaultCollider;
            HiddenCollider = hiddenCollider;
            // Mass properties come from the default collider's blob when it exists; otherwise a
            // unit sphere is used.
            MassProperties = defaultCollider.IsCreated ? defaultCollider.Value.MassProperties : MassProperties.UnitSphere;
        }
    }
}

/*
 * Builds, inside the Unity editor, a packed runtime form of an asset and reads it back. Rebuild
 * opens each script graph and gathers what the script outputs reference: animation clips, mesh
 * sets and inline curves. It then sorts the asset's transforms into static and dynamic sub-assets
 * with their colliders and lights, compiles the scripts, and writes every array into a
 * Builder<Packed> stored in _data. The order of steps matters because each step writes indices
 * that later steps read: gathering decides which transforms are dynamic, and the dynamic order is
 * then written into script outputs and packed records. TryLoad and GetData return the stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.Animation;
using Bounce.ManagedCollections;
using Bounce.TaleSpire.Physics;
using Bounce.Unmanaged;
using BSR;
using GraphProcessor;
using JetBrains.Annotations;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Runtime;
using Unity.Collections;
using UnityEditor;
using UnityEditor.Animations;
using UnityEditor.SceneManagement;
using UnityEngine;
using Array = System.Array;
using Object = UnityEngine.Object;
using ScriptOutput = Spaghet.ScriptOutput;

using float3 = Unity.Mathematics.float3;
using float3x3 = Unity.Mathematics.float3x3;
using float4 = Unity.Mathematics.float4;
using float4x4 = Unity.Mathematics.float4x4;

using double3 = Unity.Mathematics.double3;
using double3x3 = Unity.Mathematics.double3x3;
using double4 = Unity.Mathematics.double4;
using double4x4 = Unity.Mathematics.double4x4;

using quaternion = Unity.Mathematics.quaternion;
using RigidTransform = Unity.Mathematics.RigidTransform;

using uint4 = Unity.Mathematics.uint4;

using static Unity.Mathematics.math;

/// <summary>
/// Asset component whose Rebuild turns the scripts and child hierarchy under its transform into one
/// packed blob held in _data.
/// </summary>
public
class TsAsset : ScriptRoot
{
	public
	const string CONTENT_SUB_DIR_NAME = "CONTENT";

	public
	const string TEXTURES_CONTENT_SUB_DIR_NAME = "Textures";
	public
	const string MESHES_CONTENT_SUB_DIR_NAME = "Meshes";
	public
	const string MATERIALS_CONTENT_SUB_DIR_NAME = "Materials";

	/// <summary>
	/// Each entry is opened as a graph during Rebuild, and its Id goes into Packed.ScriptIds.
	/// EnsureInitialized replaces a null list with an empty one.
	/// </summary>
	[SerializeField] public List<TsAssetScript> Scripts;

	// NOTE: Making these public to they get migrated during an import
	[SerializeField] public AssetMeshRenderer[]   SubAssetRenderInfo;
	/// <summary>
	/// Replaced on every Rebuild by the unique light prototypes from GetSubAssets. Prototype
	/// indices in the packed light counts and light infos are positions in this array.
	/// </summary>
	[SerializeField] public TsLight[] LightPrototypes;

	/// <summary>
	/// Holds the packed bytes. Rebuild replaces them via ReplaceData, and TryLoad reads them back.
	/// </summary>
	[SerializeField] ClassicallySerializedAssetResources _data;

	[SerializeField, HideInInspector] uint4 _idRaw;
	// NOTE: Used to verify if _idRaw matches the Unity Ids of this object
	[SerializeField, HideInInspector] int   _lastUnityId;

	/// <summary>
	/// Flat layout written by Rebuild, with each BSR.Array field allocated or packed once. Records
	/// refer to each other by index into these arrays, most often into DynamicSubAssets.
	/// </summary>
	public
	unsafe struct Packed : Spaghet.VM.IScriptResources
	{
		/// <summary>
		/// Parallel to Scripts, so slot i of both belongs to the same script graph. A script whose
		/// compile result is null gets a default id here.
		/// </summary>
		public
		BSR.Array<NGuid> ScriptIds;

		public
		BSR.Array<Spaghet.Compiler.CompileResults.Packed> Scripts;

		/// <summary>
		/// Indexed by the PrimaryResourceIndex of SetMesh outputs. The renderer indices inside each
		/// set point into the combined renderer list, with asset renderers first.
		/// </summary>
		public
		BSR.Array<MultiMeshSet.Packed> MeshSets;

		/// <summary>
		/// Indexed by the PrimaryResourceIndex of Animation outputs. There is one entry per
		/// distinct (animator transform, clip) pair.
		/// </summary>
		public
		BSR.Array<TsAnimationClip.Packed> AnimationClips;

		/// <summary>
		/// One entry per CurveNode across all scripts, at the index stored in that node's
		/// ResourceIndex.
		/// </summary>
		public
		BSR.Array<TsAnimationSequenceSet.Packed> InlineCurves;

		/// <summary>
		/// Holds only static sub-assets that have a renderer. Static sub-assets without one still
		/// contribute colliders below.
		/// </summary>
		public
		BSR.Array<StaticSubAsset.Packed> StaticSubAssets;

		/// <summary>
		/// Ordered by SubAsset.SortByParent. Animation clips, mesh sets, dynamic colliders and
		/// dynamic lights refer to entries by their position after that sort.
		/// </summary>
		public
		BSR.Array<DynamicSubAsset.Packed> DynamicSubAssets;

		public
		BSR.Array<StaticBoxCollider.Packed> StaticBoxColliders;
		public
		BSR.Array<StaticMeshCollider.Packed> StaticMeshColliders;
		public
		BSR.Array<DynamicBoxCollider.Packed> DynamicBoxColliders;
		public
		BSR.Array<DynamicMeshCollider.Packed> DynamicMeshColliders;

		/// <summary>
		/// One entry per light prototype index used by static lights, holding how many lights share
		/// it, sorted by prototype index.
		/// </summary>
		public
		BSR.Array<TsLightCount>  StaticLightCounts;
		public
		BSR.Array<TsLightCount>  DynamicLightCounts;
		/// <summary>
		/// One entry per static light, with its transform flattened relative to its sub-asset root.
		/// </summary>
		public
		BSR.Array<TsStaticLightInfo> StaticLightsInfo;
		/// <summary>
		/// One entry per dynamic light, carrying the index of the dynamic sub-asset that owns it.
		/// </summary>
		public
		BSR.Array<DynamicLightsInfo> DynamicLightsInfo;

		/// <summary>
		/// The interface views are built from the pointer and length of the matching BSR.Array, so
		/// they cover the same memory the arrays describe.
		/// </summary>
		NativeRefView<TsAnimationClip.Packed> Spaghet.VM.IScriptResources.AnimationClips =>
			new NativeRefView<TsAnimationClip.Packed>((TsAnimationClip.Packed*)AnimationClips.GetUnsafePtr(), AnimationClips.Length);
		NativeRefView<TsAnimationSequenceSet.Packed> Spaghet.VM.IScriptResources.InlineCurves =>
			new NativeRefView<TsAnimationSequenceSet.Packed>((TsAnimationSequenceSet.Packed*)InlineCurves.GetUnsafePtr(), InlineCurves.Length);
		NativeRefView<MultiMeshSet.Packed> Spaghet.VM.IScriptResources.MeshSets =>
			new NativeRefView<MultiMeshSet.Packed>((MultiMeshSet.Packed*)MeshSets.GetUnsafePtr(), MeshSets.Length);
	}

	/// <summary>
	/// Loading is delegated to _data. The allocator chosen here is the one the returned root is
	/// allocated with.
	/// </summary>
	public bool TryLoad(Allocator allocator, out Root<Packed> root)
	{
		return _data.TryLoad(allocator, out root);
	}

	/// <summary>
	/// Loads with the persistent allocator and throws instead of returning false when loading
	/// fails.
	/// </summary>
	public Root<Packed> GetData()
	{
		if (TryLoad(Allocator.Persistent, out var data))
		{
			return data;
		}
		else
		{
			throw new Exception("TsAsset: Failed to get data");
		}
	}

	/// <summary>
	/// Imports can leave Scripts and _data null, so Rebuild calls this first. A null field gets a
	/// fresh empty instance and an existing one is kept.
	/// </summary>
	void EnsureInitialized()
	{
		if (_idRaw.Equals(default) //
		 || _lastUnityId.Equals(GetInstanceID()) == false //
		)
		{
			var guids = UnityEditor.AssetDatabase.FindAssets("t:TsContentPack");
		}

		if (Scripts == null)
		{
			Scripts = new List<TsAssetScript>();
		}

		if (_data == null)
		{
			_data = new ClassicallySerializedAssetResources();
		}
	}

	/// <summary>
	/// Runs every stage in dependency order and overwrites _data, LightPrototypes and
	/// SubAssetRenderInfo. Graph nodes and outputs are also given the resource indices the compiled
	/// scripts use.
	/// </summary>
	public void Rebuild()
	{
		// NOTE: Imports set the runtimeData to null, which will crash the rebuild
		EnsureInitialized();

		while (true)
		{
			
			// Children are visited from the last index down, so destroying one does not shift the
			// indices still to be visited. Every child named "~LightRoot~" is destroyed, with
			// asset destruction allowed.
			var childCount = transform.childCount;
			for (int i = childCount - 1; i >= 0; --i)
			{
				var child = transform.GetChild(i);
				if (child.name == "~LightRoot~")
				{
					Object.DestroyImmediate(child.gameObject, true);
				}
			}
			break;
		}

		var scriptGraphs = Scripts.MapArray(x => (x.Id, graph: x.OpenGraph(transform)));

		// Must run before GetSubAssets, because the transforms it reports decide which sub-assets
		// become dynamic.
		var (dependentTransforms,
			rendererAnimatonTransformPairs,
			meshRenderers,
			meshSets,
			animationCurves) = GatherScriptResources(transform, scriptGraphs);

		var (assetMeshRenderers, staticallyRenderedSubAssets, staticallyHiddenSubAssets, dynamicSubAssets, prototypes, staticLightCounts, dynamicLightCounts, (staticLightInfo, dynamicLightInfo)) = GetSubAssets(transform, dependentTransforms);

		LightPrototypes = prototypes;

		// Compiling waits until GetSubAssets has sorted the dynamic sub-assets, because output
		// indices are looked up in that final order.
		var compiled = scriptGraphs.MapArray(x => (x.Id, PushResourceIndiciesAndCompileScript(x.graph, dynamicSubAssets)));

		var animationClips = rendererAnimatonTransformPairs.MapArray(x => new TsAnimationClip(x.transform, x.clip));

		// Each CurveNode curve becomes a float sequence set with the curve on channel X only.
		var inlineCurves = animationCurves.MapArray(c =>
		{
			var seqSet = new TsAnimationSequenceSet(null, TsAnimationKind.Float, WrapMode.Default);
			seqSet.SetChannel(c, TsChannelId.X);

			return seqSet;
		});

		// Hidden static sub-assets are included here only so their colliders are collected. They
		// are not packed as StaticSubAssets.
		var staticSubAssets = staticallyRenderedSubAssets.Concat(staticallyHiddenSubAssets);

		// Each collider component on a sub-asset transform becomes one record, so a transform with
		// two BoxColliders yields two records.
		var staticSubmeshBoxColliders = 
			staticSubAssets
			.SelectMany(x => 
				x.Transform
				.GetComponents<BoxCollider>()
				.Select(y => new StaticBoxCollider(x, y)))
			.ToArray();

		var dynamicSubmeshBoxColliders = 
			dynamicSubAssets
			.SelectMany(x => 
				x.Transform
				.GetComponents<BoxCollider>()
				.Select(y => new DynamicBoxCollider(x, y)))
			.ToArray();

		// Mesh colliders are filtered by IsValid, while box colliders are kept unfiltered.
		var staticSubmeshMeshColliders = 
			staticSubAssets
			.SelectMany(x => 
				x.Transform
				.GetComponents<MeshCollider>()
				.Select(y => new StaticMeshCollider(x, y)))
			.Where(x => x.IsValid).ToArray();

		var dynamicSubmeshMeshColliders = 
			dynamicSubAssets
			.SelectMany(x => 
				x.Transform
				.GetComponents<MeshCollider>()
				.Select(y => new DynamicMeshCollider(x, y)))
			.Where(x => x.IsValid).ToArray();

		// Asset renderers come first in the combined list, which keeps the RendererIndex values of
		// sub-assets valid. Script mesh indices are shifted past them.
		var combinedMeshRenderers = CombineMeshRenderersAndUpdateMeshSets(assetMeshRenderers, meshRenderers, meshSets);
		Bounce.BDebug.Assert(combinedMeshRenderers.FindIndex(x => x.Mesh == null) == -1, "Null mesh found in AssetMeshRender of " + name);

		SubAssetRenderInfo = combinedMeshRenderers;

		// Each field of packed is allocated through builder and then filled element by element.
		// ReplaceData at the end takes the finished builder.
		ref var packed = ref Builder<Packed>.Create(Allocator.Persistent, out var builder);

		int n = compiled.Length;
		var ids  = builder.Allocate(ref packed.ScriptIds,                         n);
		var resultsPacked   = builder.Allocate(ref packed.Scripts,                               n);
		for (int i = 0; i < n; i++)
		{
			// A script whose compile result is null keeps a default id, and nothing is packed into
			// its Scripts slot.
			if (compiled[i].Item2 == null)
			{
				ids[i] = default;
				compiled[i] = default;
			}
			else
			{
				ids[i] = compiled[i].Id;
				compiled[i].Item2.Pack(ref builder, ref resultsPacked.ElementRef(i));
			}
		}

		n = rendererAnimatonTransformPairs.Length;
		var clipPack = builder.Allocate(ref packed.AnimationClips, n);
		// Maps each dynamic sub-asset transform to its sorted index, so clips can refer to
		// animated transforms by position in DynamicSubAssets.
		var transformToDynamicSubassetIndexMap = dynamicSubAssets.MapDict((x, i) => (x.Transform, i));
		for (var i = 0; i < n; ++i)
		{
			animationClips[i].Pack(ref builder, ref clipPack.ElementRef(i), transformToDynamicSubassetIndexMap);
		}

		n = animationCurves.Length;
		var curvePack = builder.Allocate(ref packed.InlineCurves, n);
		for (var i = 0; i < n; ++i)
		{
			inlineCurves[i].Pack(ref builder, ref curvePack.ElementRef(i),
				60, null);
		}

		// Only the statically rendered list is packed. The hidden static list was used for
		// colliders only.
		n = staticallyRenderedSubAssets.Length;
		var scPack = builder.Allocate(ref packed.StaticSubAssets, n);
		for (var i = 0; i < n; ++i)
		{
			staticallyRenderedSubAssets[i].Pack(ref builder, ref scPack.ElementRef(i));
		}

		n = dynamicSubAssets.Length;
		var dscPack = builder.Allocate(ref packed.DynamicSubAssets, n);
		for (var i = 0; i < n; ++i)
		{
			// Each dynamic sub-asset is packed with the whole sorted array, which is the same
			// order every other index refers to.
			dynamicSubAssets[i].Pack(ref builder, ref dscPack.ElementRef(i), dynamicSubAssets);
		}

		n = meshSets.Length;
		var multiTransformPack = builder.Allocate(ref packed.MeshSets, n);
		for (var i = 0; i < n; ++i)
		{
			// Mesh sets already carry renderer indices shifted by
			// CombineMeshRenderersAndUpdateMeshSets.
			meshSets[i].Pack(ref builder, ref multiTransformPack.ElementRef(i), dynamicSubAssets);
		}

		n = staticSubmeshBoxColliders.Length;
		var sbcPack = builder.Allocate(ref packed.StaticBoxColliders, n);
		for (var i = 0; i < n; ++i)
		{
			staticSubmeshBoxColliders[i].Pack(ref builder, ref sbcPack.ElementRef(i));
		}

		n = staticSubmeshMeshColliders.Length;
		var smcPack = builder.Allocate(ref packed.StaticMeshColliders, n);
		for (var i = 0; i < n; ++i)
		{
			staticSubmeshMeshColliders[i].Pack(ref builder, ref smcPack.ElementRef(i));
		}

		n = dynamicSubmeshBoxColliders.Length;
		var dbcPack = builder.Allocate(ref packed.DynamicBoxColliders, n);
		for (var i = 0; i < n; ++i)
		{
			dynamicSubmeshBoxColliders[i].Pack(ref builder, ref dbcPack.ElementRef(i), dynamicSubAssets);
		}

		n = dynamicSubmeshMeshColliders.Length;
		var dmcPack = builder.Allocate(ref packed.DynamicMeshColliders, n);
		for (var i = 0; i < n; ++i)
		{
			dynamicSubmeshMeshColliders[i].Pack(ref builder, ref dmcPack.ElementRef(i), dynamicSubAssets);
		}

		// Light counts and infos are plain arrays and are packed directly, without per-element
		// packing.
		builder.Pack(ref packed.StaticLightCounts,  staticLightCounts);
		builder.Pack(ref packed.DynamicLightCounts, dynamicLightCounts);

		builder.Pack(ref packed.StaticLightsInfo,  staticLightInfo);
		builder.Pack(ref packed.DynamicLightsInfo,  dynamicLightInfo);

		// Final pack step
		_data.ReplaceData(ref builder);

		// The object is marked dirty and prefab overrides are recorded so the editor keeps the new
		// data. Inside prefab editing, the stage scene is also marked dirty.
		EditorUtility.SetDirty(gameObject);
		PrefabUtility.RecordPrefabInstancePropertyModifications(gameObject);

		var prefabStage = PrefabStageUtility.GetCurrentPrefabStage();
		if (prefabStage != null)
		{
			EditorSceneManager.MarkSceneDirty(prefabStage.scene);
		}
	}

	/// <summary>
	/// Walks every node of every script graph. A CurveNode gets the next curve index. Each output
	/// of an OutputNode is resolved to its target through ScriptTargetId components under assetRoot
	/// and recorded as a resource or a dependent transform. An output whose target id or clip name
	/// is not found is skipped and keeps its previous PrimaryResourceIndex.
	/// </summary>
	static
	(Transform[] dependentTransforms, // SubassetMeshRenderes or RenderersWithRelevantAnimations transforms
	(Transform transform, AnimationClip clip)[] rendererAnimatonTransformPairs,
	AssetMeshRenderer[] meshRenderers,
	MultiMeshSet[] meshSets,
	AnimationCurve[] animationCurves)
	GatherScriptResources(Transform assetRoot, (NGuid Id, RealtimeGraph graph)[] scriptGraphs)
	{
		var dependentTransforms = new HashSet<Transform>();
		var rendererAnimationTransformPairs = new List<(Transform transform, AnimationClip clip)>();
		var animationCurves = new List<AnimationCurve>(10);
		var meshRenderers = new List<AssetMeshRenderer>();
		var multiTransformSets = new List<MultiMeshSet>();

		var animators = assetRoot.GetComponentsInChildren<Animator>();
		// Parallel to animators. Components without a ScriptTargetId map to NGuid.Empty, so
		// IndexOf finds the first component whose id matches.
		var animatorIds = animators.MapArray(x => x.GetComponent<ScriptTargetId>() is var id && id != null ? id.Id : NGuid.Empty);

		var scriptMeshRenderers = assetRoot.GetComponentsInChildren<MeshRenderer>();
		var scriptRendererIds = scriptMeshRenderers.MapArray(x => x.GetComponent<ScriptTargetId>() is var id && id != null ? id.Id : NGuid.Empty);
		
		var transforms = assetRoot.GetComponentsInChildren<Transform>();
		var scriptTransformIds = transforms.MapArray(x => x.GetComponent<ScriptTargetId>() is var id && id != null ? id.Id : NGuid.Empty);
		
		foreach (var (_, graph) in scriptGraphs)
		{
			foreach (var node in graph.nodes)
			{
				if (node is CurveNode curveNode)
				{
					// The curve index equals the list position before the add, so the first curve
					// gets 0, the next 1, and so on.
					int curveIndex = animationCurves.Count;
					curveNode.ResourceIndex = curveIndex;
					animationCurves.Add(curveNode.Curve);
					continue;
				}

				if (node is OutputNode outputNode)
				{
					foreach (var output in outputNode.ScriptOutputs)
					{
						switch (output.Kind)
						{
							case ScriptOutput.OutputKind.Animation:
								var animatorId = new NGuid(output.TargetId);
								var animatorIndex = animatorIds.IndexOf(animatorId);
								if (animatorIndex == -1)
									break;
										
								var animator   =  animators[animatorIndex];
								// The animator's controller must be an AnimatorController for the
								// cast to succeed. Clips are then matched by name, and the first
								// match wins.
								var controller = (AnimatorController) animator.runtimeAnimatorController;
								var clips      = controller.animationClips;
								var clipIndex  = clips.FindIndex(x => x.name == output.ClipName);
								if (clipIndex == -1)
									break;
										
								(Transform transform, AnimationClip clip) pair = (animator.transform, clips[clipIndex]);
								// Tuple equality removes duplicates. Two outputs that play the
								// same clip on the same animator share one pair and get the same
								// index.
								var pairIndex = rendererAnimationTransformPairs.IndexOf(pair);
								if (pairIndex == -1)
								{
									pairIndex = rendererAnimationTransformPairs.Count;
									rendererAnimationTransformPairs.Add(pair);
								}

								output.PrimaryResourceIndex = pairIndex;

								// Every transform that a clip binding resolves to becomes
								// dependent, which later makes it a dynamic sub-asset so the
								// animation can move it.
								var bindings = AnimationUtility.GetCurveBindings(pair.clip);
								foreach (var binding in bindings)
								{
									var child = TsAnimationClip.GetAnimTargetFromPath(pair.transform, binding.path);
									if (child != null)
									{
										dependentTransforms.Add(child.transform);
									}
								}

								break;
							case ScriptOutput.OutputKind.SetMesh:
								var rendererId = new NGuid(output.TargetId);
								var rendererIndex = scriptRendererIds.IndexOf(rendererId);
								if (rendererIndex == -1)
									break;
										
								var renderer = scriptMeshRenderers[rendererIndex];
								var meshes = output.Meshes;
								var meshIndices = new List<int>();

								var meshCount = meshes.Count;
								for (var i = 0; i < meshCount; ++i)
								{
									var mesh  = meshes[i];
									// A mesh reuses any existing entry that is batchable with the
									// renderer. The stored indices point into this local list
									// until CombineMeshRenderersAndUpdateMeshSets shifts them.
									var index = meshRenderers.FindIndex(x => x.BatchableWith(renderer, mesh));
									if (index == -1)
									{
										index = meshRenderers.Count;
										meshRenderers.Add(new AssetMeshRenderer(renderer, mesh));
									}
									
									meshIndices.Add(index);
								}

								// The set's index is the list count before the add, matching how
								// curve and clip indices are assigned.
								output.PrimaryResourceIndex = multiTransformSets.Count;
								multiTransformSets.Add(new MultiMeshSet(renderer, meshIndices.ToArray()));
								dependentTransforms.Add(renderer.transform);
								break;
							case ScriptOutput.OutputKind.SetPosition:
							case ScriptOutput.OutputKind.SetRotation:
							case ScriptOutput.OutputKind.SetLightIntensity:
								// Position, rotation and light-intensity outputs only mark their
								// target transform as dependent. Their resource index is set later
								// by PushResourceIndiciesAndCompileScript.
								var colliderId = new NGuid(output.TargetId);
								var colliderIndex = scriptTransformIds.IndexOf(colliderId);
								if (colliderIndex == -1)
									break;
										
								dependentTransforms.Add(transforms[colliderIndex]);
								break;
							default:
								// Any output kind not handled above stops the rebuild with an
								// exception.
								throw new ArgumentOutOfRangeException();
						}
					}
				}
			}
		}

		return (dependentTransforms.ToArray(), rendererAnimationTransformPairs.ToArray(), meshRenderers.ToArray(), multiTransformSets.ToArray(), animationCurves.ToArray());
	}

	/// <summary>
	/// Overwrites PrimaryResourceIndex for transform-targeting outputs with the target's position
	/// in the sorted dynamic sub-assets, then compiles the graph. Only the first OutputNode of the
	/// graph is updated here.
	/// </summary>
	static
	CompileResults PushResourceIndiciesAndCompileScript(RealtimeGraph graph, DynamicSubAsset[] dynamicSubAssets)
	{
		var outputNode = (OutputNode) graph.nodes.Find(x => x is OutputNode);
		if (outputNode != null)
		{
			foreach (var output in outputNode.ScriptOutputs)
			{
				switch (output.Kind)
				{
					case ScriptOutput.OutputKind.SetMesh:
					case ScriptOutput.OutputKind.SetPosition:
					case ScriptOutput.OutputKind.SetRotation:
					case ScriptOutput.OutputKind.SetLightIntensity:
						var transformId = new NGuid(output.TargetId);
						// Gives -1 when no dynamic sub-asset has this id. Animation outputs keep
						// the index set while gathering.
						output.PrimaryResourceIndex = dynamicSubAssets.FindIndex(x => x.Id == transformId);
						break;
					case ScriptOutput.OutputKind.Animation:
						break;
					default:
						throw new Exception("Unknown OutputKind");
				}
			}
		}

		var scriptGraphProcessor = new RealtimeGraphProcessor(graph);
		return scriptGraphProcessor.Compile();
	}

	/// <summary>
	/// Shifts by the count of asset renderers. With 3 asset renderers, a set holding [0, 1] becomes
	/// [3, 4], and -1 entries stay -1. The shift changes the sets' index arrays in place.
	/// </summary>
	static
	AssetMeshRenderer[] CombineMeshRenderersAndUpdateMeshSets(AssetMeshRenderer[] assetMeshRenderers, AssetMeshRenderer[] multiMeshRenderers, MultiMeshSet[] meshSets)
	{
			// NOTE: Combine asset and script meshes to one array, and, if necessary, adjust
			// the references in the MultiMeshSets to be correct.
		var combinedMeshRenderers = new List<AssetMeshRenderer>(assetMeshRenderers);
		combinedMeshRenderers.AddRange(multiMeshRenderers);

		var n = assetMeshRenderers.Length;
		foreach (var meshSet in meshSets)
		{
			var meshRefs = meshSet.MeshRendererIndices;
			for (int i = 0; i < meshRefs.Length; i++)
			{
				if (meshRefs[i] != -1)
				{
					meshRefs[i] += n;
				}
			}
		}

		return combinedMeshRenderers.ToArray();
	}

	/// <summary>
	/// Candidates are mesh renderers with a MeshFilter, each carrying its unique-renderer index,
	/// plus script-dependent, collider and light transforms that carry -1. Each candidate is
	/// dynamic if it or an ancestor is dependent, and static otherwise. Static candidates are split
	/// by whether they have a renderer. Lights are counted per prototype, separately for static and
	/// dynamic lights.
	/// </summary>
	static
	(AssetMeshRenderer[] assetMeshRenderers, StaticSubAsset[] staticallyRenderedSubAssets, StaticSubAsset[] staticallyHiddenSubAssets, DynamicSubAsset[] dynamicSubAssets, TsLight[] lightPrototypes, TsLightCount[] staticLightState, TsLightCount[] dynamicLightState, (TsStaticLightInfo[] staticLightInfo, DynamicLightsInfo[] dynamicLightInfo) lightsStateStartOffsets)
	GetSubAssets(Transform assetRoot, Transform[] transformsDirectlyManipulatedByScripts)
	{
		var allPotentialSubAssets = new List<(Transform, int)>();

		// The check is linear and only adds transforms that are not listed yet, each with renderer
		// index -1.
		void aggregateTransforms(IEnumerable<Transform> transforms)
		{
			foreach (var transform in transforms)
			{
				// NOTE: Check if the transform already exists
				if (allPotentialSubAssets.FindIndex(x => x.Item1 == transform) == -1)
					allPotentialSubAssets.Add((transform, -1));
			}
		}

		// Renderers without a MeshFilter are dropped, so they never become sub-assets or renderer
		// entries.
		var meshRenderers = assetRoot.GetComponentsInChildren<MeshRenderer>()
			.Select(x => (
				renderer: x,
				filter: x.GetComponent<MeshFilter>()
			))
			.Where(x => x.filter != null)
			.Select(x => x.renderer)
			.ToArray();
		var boxColliderTransforms = 
			assetRoot.GetComponentsInChildren<BoxCollider>()
				.MapArray(x => x.transform);
		var meshColliderTransforms =
			assetRoot.GetComponentsInChildren<MeshCollider>()
				.Where(x => x.sharedMesh != null)
				.Select(x => x.transform);
		var lightTransforms = assetRoot.GetComponentsInChildren<Light>()
			.Select(x => x.transform);

		var prototypes = new List<TsLight>();
		var (uniqueRenderers, rendererLoadIndices) = UniqueRenderers(meshRenderers);
		var assetMeshRenderers = uniqueRenderers.MapArray(x => new AssetMeshRenderer(x, null));
		// Renderer transforms are added first, so they keep their renderer index and the later
		// aggregate calls skip them.
		allPotentialSubAssets.AddRange(rendererLoadIndices);

		aggregateTransforms(transformsDirectlyManipulatedByScripts);
		aggregateTransforms(boxColliderTransforms);
		aggregateTransforms(meshColliderTransforms);
		aggregateTransforms(lightTransforms);

		var subAssetStaticallyRenderedList = new List<StaticSubAsset>();
		var subAssetStaticallyCuttedList = new List<StaticSubAsset>();
		var subAssetDynamicList = new List<DynamicSubAsset>();

		var staticLightStateDict = new Dictionary<int, int>();
		var dynamicLightStateDict = new Dictionary<int, int>();

		var staticLightInfoList = new List<TsStaticLightInfo>();
		var dynamicLightInfoList = new List<DynamicLightsInfo>();
		var pendingDynamicLights = new List<(int prototypeIndex, TsLight.LightKind lightKind, TsLight.ColorAndIntensity color, Transform transform, float lightRange, float lightSpotAngle)>();

		foreach (var (transform, rendererIndex) in allPotentialSubAssets)
		{
			// The nearest strict ancestor found in the dependent list, or null. The transform
			// itself is checked separately in isDynamic.
			var dynamicRoot = DynamicRoot(transform, transformsDirectlyManipulatedByScripts);

			var subAssetRoot = dynamicRoot == null ? assetRoot : dynamicRoot;

			var isDynamic = dynamicRoot != null || transformsDirectlyManipulatedByScripts.Contains(transform);

			var light = transform.GetComponent<Light>();

			if (isDynamic)
			{
				var dynamicParent = transform.parent;
				// Example: under assetRoot > A (dependent) > B (renderer), B has root A and parent
				// A, which is a candidate, so the flag is false and FlattenTransform(A, A, false)
				// gives identity. A has no dynamic root, so its matrix from assetRoot includes
				// assetRoot's own TRS.
				var rootIsItself = allPotentialSubAssets.Exists(x => x.Item1 == dynamicParent);

				var scriptTargetId = transform.GetComponent<ScriptTargetId>();

				var (prototypeIndex, color, lightKind, lightRange, lightSpotAngle) = ProcessLights(light, prototypes, dynamicLightStateDict);
				if (light != null)
				{
					// The light is keyed to this sub-asset's index once the sort below is done.
					pendingDynamicLights.Add((prototypeIndex, lightKind, color, transform, lightRange, lightSpotAngle));
				}


				var result = new DynamicSubAsset
				{
					Id = scriptTargetId != null ? scriptTargetId.Id : default,
					Transform = transform,
					RootTransform = subAssetRoot,
					TRSFromParentToRoot = FlattenTransform(subAssetRoot, dynamicParent, !rootIsItself || dynamicRoot == null), // NOTE: Do not include root transform if this object is a child of it.
					RendererIndex = rendererIndex,
					Position = transform.localPosition,
					Rotation = transform.localRotation,
					Scale = transform.localScale,
				};

				subAssetDynamicList.Add(result);
			}
			else
			{
				// Static candidates with renderer index -1 go to the hidden list, which is used
				// for colliders only.
				var list = rendererIndex == -1 ? subAssetStaticallyCuttedList : subAssetStaticallyRenderedList;
				
				var (prototypeIndex, color, lightKind, lightRange, lightSpotAngle) = ProcessLights(light, prototypes, staticLightStateDict);
				
				if (light != null)
				{
					// Static lights store their pose relative to the sub-asset root, always
					// including the root's own local TRS.
					var relativeLightTransform = FlattenRigidTransform(subAssetRoot, transform, true);
					staticLightInfoList.Add(new TsStaticLightInfo(prototypeIndex, relativeLightTransform, lightKind, color, lightRange, lightSpotAngle));

				}
				// NOTE:
				// If subassetParent == assetRoot, this will just give us relative to model space
				// otherwise this will give the transform it has as a subasset (think mounts for weapons like scopes, etc)

				var result = new StaticSubAsset
				{
					Transform           = transform,
					RootTransform       = subAssetRoot,
					TRSFromRoot         = FlattenTransform(subAssetRoot, transform, true), // NOTE: Always include the root transform
					RendererIndex       = rendererIndex
				};
				list.Add(result);
			}
		}

		subAssetDynamicList.Sort((x, y) => SubAsset.SortByParent(x.Transform, y.Transform));

		// Each pending light came from a transform that was added to the dynamic list, so
		// FindIndex here locates its owner after the sort.
		foreach (var p in pendingDynamicLights)
		{
			dynamicLightInfoList.Add(new DynamicLightsInfo(p.prototypeIndex, p.lightKind, p.color, subAssetDynamicList.FindIndex(x => x.Transform == p.transform), p.lightRange, p.lightSpotAngle));
		}

		// NOTE: THIS IS VERY IMPORTANT to not have wrong anims when loading
		var validateList = subAssetDynamicList.MapArray(x => x.RendererIndex).FilterList(x => x != -1);
		// Among dynamic sub-assets that have renderers, the first must have the lowest renderer
		// index. For example, [2, 5, 3] passes and [3, 2] fails hard.
		Bounce.BDebug.AssertHard(validateList.Count <= 1 || validateList.FindIndex(x => x < validateList[0]) == -1, "First dynamic subasset did not have the lowest render-index, breaking the invariant");

		var staticLightCounts = SummarizeLightCounts(staticLightStateDict);
		var dynamicLightCounts = SummarizeLightCounts(dynamicLightStateDict);

		return 
		(meshRenderers: assetMeshRenderers, 
		staticallyRenderedSubAssets: subAssetStaticallyRenderedList.ToArray(), 
		staticallyHiddenSubAssets: subAssetStaticallyCuttedList.ToArray(), 
		dynamicSubAssets:           subAssetDynamicList.ToArray(), 
		lightPrototypes: prototypes.ToArray(),
		staticLightState: staticLightCounts,
		dynamicLightState: dynamicLightCounts,
		(staticLightInfoList.ToArray(), dynamicLightInfoList.ToArray()));
	}

	/// <summary>
	/// Turns the prototype-to-count map into an array sorted by prototype index. A key of -1, from
	/// a light whose prototype could not be created, sorts first.
	/// </summary>
	static
	TsLightCount[] SummarizeLightCounts(Dictionary<int, int> lightCounts)
	{
		var lightCountArray = new TsLightCount[lightCounts.Count];
		var i = 0;
		foreach (var (lightPrototypeIndex, count) in lightCounts)
		{
			lightCountArray[i] = new TsLightCount(lightPrototypeIndex, count);

			++i;
		}
		Array.Sort(lightCountArray, (a, b) => a.LightPrototypeIndex.CompareTo(b.LightPrototypeIndex));

		return lightCountArray;
	}

	/// <summary>
	/// A null light returns index -1 and Unknown kind without counting. Otherwise the light reuses
	/// an equal prototype or adds a new one, and its count is incremented. Two matching point
	/// lights give prototype 0 with a count of 2. If TryCreate fails, the light is counted under
	/// -1.
	/// </summary>
	static
	(int prototypeIndex, TsLight.ColorAndIntensity color, TsLight.LightKind lightKind, float lightRange, float lightSpotAngle) ProcessLights (Light light, List<TsLight> lightPrototypes, Dictionary<int, int> lightCounts)
	{
		if (light == null)
		{
			return (-1, default, TsLight.LightKind.Unknown, 0, 0);
		}

		var color = new TsLight.ColorAndIntensity(light);

		var existingLightIndex = lightPrototypes.FindIndex(x => x.PrototypeEqual(light));
		var lightKind = TsLight.TsLightKindOfUnityLight(light);
		if (existingLightIndex == -1)
		{
			if (TsLight.TryCreate(light, out var prototype))
			{
				existingLightIndex = lightPrototypes.Count;
				lightPrototypes.Add(prototype);
			}
		}

		if (lightCounts.TryGetValue(existingLightIndex, out var count))
		{
			lightCounts[existingLightIndex] = count + 1;
		}
		else
		{
			lightCounts[existingLightIndex] = 1;
		}

		return (existingLightIndex, color, lightKind, light.range, light.spotAngle);
	}

	/// <summary>
	/// Walks up from the parent and returns the first ancestor contained in the list. Contains is a
	/// linear search at each step.
	/// </summary>
	static Transform DynamicRoot(Transform transform, Transform[] transformsDirectlyManipulatedByScripts)
	{
		for(var parent = transform.parent; parent != null; parent = parent.parent)
		{
			if (transformsDirectlyManipulatedByScripts.Contains(parent)) 
			{
				return parent;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the distinct renderers and, for each input renderer, its transform with the index of
	/// its batchable match. For R0, R1 and R2, where R2 batches with R0, the result is [R0, R1]
	/// with indices [0, 1, 0].
	/// </summary>
	static (MeshRenderer[] Owners, (Transform Transform, int RendererIndex)[]) UniqueRenderers(MeshRenderer[] renderers)
	{
		var list = new List<MeshRenderer>(renderers.Length);
		var pairs = new (Transform, int)[renderers.Length];
		
		var i = 0;

		foreach(var renderer in renderers)
		{
			var idx = list.FindIndex(x => BatchableRenderers(x, renderer));

			if (idx == -1)
			{
				idx = list.Count;
				list.Add(renderer);
			}

			pairs[i] = (renderer.transform, idx);
			i++;
		}

		return (list.ToArray(), pairs);
	}

	/// <summary>
	/// Renderers batch when their shared material and mesh are the same. If both lack a MeshFilter,
	/// both meshes are null and compare equal.
	/// </summary>
	static
	bool BatchableRenderers(MeshRenderer a, MeshRenderer b)
	{
		return a.sharedMaterial == b.sharedMaterial && a.GetComponent<MeshFilter>()?.sharedMesh == b.GetComponent<MeshFilter>()?.sharedMesh;
	}

	/// <summary>
	/// Recurses from start up to root, multiplying parent matrices on the left. For root R, parent
	/// P and start C, the result is R·P·C with the root included, or P·C without it. Root must be
	/// start or one of its ancestors.
	/// </summary>
	static
	float4x4 FlattenTransform(Transform root, Transform start, bool includeRootTransform)
	{
		var localTransformMatrix = (float4x4)Matrix4x4.TRS(start.localPosition, start.localRotation, start.localScale);
		if (start == root)
		{
			return includeRootTransform ? localTransformMatrix : float4x4.identity;
		}

		return Unity.Mathematics.math.mul(FlattenTransform(root, start.parent, includeRootTransform), localTransformMatrix);
	}

	/// <summary>
	/// Flattens with the same rules as FlattenTransform and wraps the matrix as a RigidTransform
	/// for static light info.
	/// </summary>
	static
	RigidTransform FlattenRigidTransform(Transform root, Transform start, bool includeRootTransform)
	{
		return new RigidTransform(FlattenTransform(root, start, includeRootTransform));
	}
}

/*
 * A creature piece on the board is built and kept here. The code spawns it from stored creature
 * data, loads its base and model assets, scales it smoothly, and answers visibility, lighting and
 * picking queries. Spawn instantiates a prefab, and Init chooses between creature asset data and
 * placeable data; both paths go through InitCommon and then start asset loaders. Each loader
 * reports back through HandleLoadedAsset, which decrements a shared pending counter; when it
 * reaches zero the piece finishes setup, and the next Update builds the selection colliders once.
 * OnScaleChanged sets a target scale that Update eases towards over about half a second.
 */
using System;
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using UnityEngine;

public partial class CreatureBoardAsset : MovableBoardAsset, IAssetContainer, IGmOverlayHighlightable
{
    #region Inspector Variables

    /// <summary>
    /// The base asset loader. Its parent transform receives the loaded base model, and its children
    /// are searched for the base collider.
    /// </summary>
    [SerializeField] private AssetLoader _baseLoader = null;
    [SerializeField] private Transform   _creatureRoot = null;

    /// <summary>
    /// One loader per model part: a single entry for creature data, and one per asset for placeable
    /// data. It is null until Init runs, and HandleLoadedAsset checks for that before matching a
    /// loader.
    /// </summary>
    AssetLoader[] _creatureLoaders;

    #region HookBodies

    /// <summary>
    /// Parent of the base model, shrunk and hidden by the flying-effect tweens.
    /// </summary>
    [SerializeField] private Transform          _baseHolderTransform = null;
    /// <summary>
    /// Its Id is passed to the legal placement check in DropAtCurrentLocation.
    /// </summary>
    [SerializeField] private BouncePhysicsBody  _physBody            = null;
    /// <summary>
    /// Physics layer given to the bodies that SetupColliders spawns for each model mesh.
    /// </summary>
    [SerializeField] public  BouncePhysicsLayer CreatureSelectionLayer;

    [SerializeField] private Transform _hookHead      = null;
    [SerializeField] private Transform _hookHitTarget = null;
    [SerializeField] private Transform _hookSpellCast = null;
    [SerializeField] private Transform _hookTorch     = null;

    #endregion

    /// <summary>
    /// Maps transition progress from 0 to 1 onto the blend factor between the starting scale and
    /// the target scale. The blend is unclamped, so curve values outside 0..1 overshoot.
    /// </summary>
    [SerializeField] private AnimationCurve _scaleTransitionCurve = null;

    #endregion Inspector Variables

    #region Private Variables

    /// <summary>
    /// Progress of the current scale transition: 1 or more means none is running, and 0 means one
    /// has just begun.
    /// </summary>
    private float _scaleTransitionValue = 1f;
    private float _targetScale          = 1f;
    /// <summary>
    /// _currentScale is the container scale when the transition began, and _targetScale is the
    /// snapped scale it moves to. _defaultScale comes from the asset data and is the reference for
    /// snapping.
    /// </summary>
    private float _currentScale         = 1f;
    private float _defaultScale                              = 1f;
    /// <summary>
    /// All renderers that take shader state. It starts with the indicator's renderers at init, and
    /// each loaded asset's renderers are appended in HandleLoadedAsset.
    /// </summary>
    public  Renderer[]  Renderers     { get; private set; } = new Renderer[0];
    public  AssetLoader BaseLoader  => _baseLoader;
    /// <summary>
    /// Count of loader callbacks still awaited. It is -1 until Init sets it, so HasLoaded and
    /// SetupColliders stay off until every asset has reported back.
    /// </summary>
    private int         _assetsStillToLoad = -1;

    /// <summary>
    /// Lights found in loaded assets. They stay disabled until loading ends and are then toggled by
    /// visibility; destroyed entries are pruned in EnableLights.
    /// </summary>
    private readonly List<Light> _lights = new List<Light>();

    /// <summary>
    /// Filled once by SetupColliders with the base cylinder collider and one mesh collider per
    /// readable model mesh. Each one is asked to rebuild when a scale transition completes.
    /// </summary>
    public readonly List<BounceCollider> SelectionColliders = new List<BounceCollider>();

    private Bounds _creatureBounds;

    private static readonly int    BaseIndex  = Shader.PropertyToID("_baseIndex");
    /// <summary>
    /// A shared scratch block reused for every renderer update. It is created in InitCommon before
    /// the first renderer is touched.
    /// </summary>
    private MaterialPropertyBlock _matBlock;

    public void SetColorBaseIndex(int index)
    {
        SetBaseColorWithIndex(index);
    }
    public void PreviewColorBaseIndex(int index)
    {
        PreviewBaseColorWithIndex(index);
    }
    #endregion Private Variables

    #region Creature Properties

    public Transform       CreatureRoot     => _creatureRoot;
    public Transform       HookHead         => _hookHead;
    public Transform       HookHitTarget    => _hookHitTarget;
    public Transform       HookSpellCast    => _hookSpellCast;
    public Transform       HookTorch        => _hookTorch;
    public Bounds          CreatureBounds   => _creatureBounds;
    public float           CreatureScale    => Creature.Scale;
    /// <summary>
    /// Uses the target scale rather than the displayed one, so during a transition it already
    /// reports the final value: radius 0.5 with target 2 gives 1.0.
    /// </summary>
    public float           BaseRadius       => _radius * _targetScale;
    public AssetLoader[]   CreatureLoaders  => _creatureLoaders;
    public ShaderStateRef  ShaderStateRef;

    #endregion Creature Properties

    #region Creature Interface Properties

    public Creature   Creature            { get; private set; }
    /// <summary>
    /// Falls back to an empty guid while no Creature component is attached.
    /// </summary>
    public CreatureGuid CreatureId        => Creature != null ? Creature.CreatureId : new CreatureGuid();
    public NGuid      BoardAssetId        { get; private set; }
    public override   bool HasDroppedIn   => GetHasDroppedIn();

    /// <summary>
    /// True only when the shader state says dropped in, no hide-volume bits are set and the piece
    /// is not explicitly hidden. With an invalid shader reference, all three checks pass.
    /// </summary>
    public bool                    IsVisible  => HasDroppedIn && GetHideVolumeMask() == 0 && !GetExplicitlyHidden();
    public bool                    IsGrounded => _currentState == State.Idle;
    public new Transform           Transform  { get; private set; }
    public bool                    HasLoaded  => _assetsStillToLoad == 0;
    public BList<Renderer>         PickableModelRenderers { get; private set; }
    public BList<Renderer>         PickableBaseRenderers  { get; private set; }
    public Renderer[]              PickableIndicatorRenderers => _pickableIndicatorRenderers;
    public Vector3                 PlacedPosition => (Vector3)Creature.LastPlacedPosition;

    #endregion Creature Interface Properties

    #region MovableBoardAsset Interface Properties

    protected override float BoardAssetScale => CreatureScale;
    public  int              AssetIndex      { get; private set; }

    private Creature.LegalPlacement _legalPlacement;

    private CreatureCylinderBounds _untransformedBaseCylinderBounds;
    private CreatureCylinderBounds _untransformedCreatureCylinderBounds;
    private Tweening.Tween          activeTween;

    /// <summary>
    /// Cached lookup, refetched when nothing is cached yet or the cached entry belongs to a
    /// different id than the current BoardAssetId.
    /// </summary>
    private AssetDb.DbEntry _dbEntry;
    public  AssetDb.DbEntry DbEntry {
        get {
            if (_dbEntry == null || _dbEntry.Id != BoardAssetId) {
                _dbEntry = AssetDb.GetIndexData(BoardAssetId);
            }

            return _dbEntry;
        }
    }

    #endregion MovableBoardAsset Interface Properties

    #region Spawning

    /// <summary>
    /// Set once SetupColliders has run, so the per-frame call from Update returns early afterwards.
    /// </summary>
    private bool _hasSetUpColliders = false;

    /// <summary>
    /// Entry point for creating a piece: it instantiates the Character prefab resource and
    /// initializes it. It throws when the creature id is empty, and returns null when the active
    /// asset is found neither as creature data nor as placeable data.
    /// </summary>
    public static CreatureBoardAsset Spawn(in CreatureDataV2 creatureData, ShaderStateRef shaderRef, int assetIndex)
    {
        var creatureBoardAsset = (Instantiate(Resources.Load("Character")) as GameObject).GetComponent<CreatureBoardAsset>();

        if (creatureData.CreatureId == default)
        {
            throw new Exception("Hit case where CreatureBoardAsset was spawned with empty CreatureGuid");
        }

        return creatureBoardAsset.Init(creatureData, shaderRef, assetIndex);
    }

    private CreatureBoardAsset Init(CreatureDataV2 creatureData, ShaderStateRef shaderRef, int assetIndex)
    {
        // The asset shown is chosen by using the active morph index into the board asset ids.
        var activeBoardAssetGuid = creatureData.BoardAssetIds[creatureData.ActiveMorphIndex];

        // Creature data is tried first, and placeable data only when no creature entry exists for
        // that id. If neither exists, the new GameObject is destroyed and null is returned.
        BlobView<CreatureData> charData = default;
        if (AssetDb.TryGetCreatureData(activeBoardAssetGuid, ref charData))
            return Init(creatureData, ref charData.Value, shaderRef, assetIndex);
        BlobView<PlaceableData> placeableData = default;
        if (AssetDb.TryGetPlaceableData(activeBoardAssetGuid, out placeableData))
            return Init(creatureData, ref placeableData.Value, shaderRef, assetIndex);

        Debug.LogError("Could not Create CreatureBoardAsset from : " + activeBoardAssetGuid + " | Deleting GameObject");
        Destroy(gameObject);
        return null;
    }

    /// <summary>
    /// Stores ids, the scale reference, hook positions, bounds and the shader reference, then
    /// initializes the movable base and the Creature component. Loaders are not started here; each
    /// caller does that afterwards.
    /// </summary>
    private void InitCommon(in CreatureDataV2 creatureData, float baseRadius, float height, float defaultScale, float3 headPos, float3 torchPos, float3 spellPos, float3 hitPos,
        in CreatureCylinderBounds untransformedBaseCylinderBounds, in CreatureCylinderBounds untransformedCreatureCylinderBounds, ShaderStateRef shaderRef, int assetIndex,
        Bounds creatureBounds)
    {
        var activeBoardAssetGuid = creatureData.BoardAssetIds[creatureData.ActiveMorphIndex];

        var scale = creatureData.GetScaleForMorph(creatureData.ActiveMorphIndex);
        
        var assetIndexData = AssetDb.GetIndexData(activeBoardAssetGuid);

        BoardAssetId = activeBoardAssetGuid;
        AssetIndex = assetIndex;
        _defaultScale = defaultScale;

        _legalPlacement = new Creature.LegalPlacement();

        ShaderStateRef = shaderRef;
        Transform      = base.transform;

        // Only the rotation around the Euler z axis is kept; x and y are zeroed before the
        // quaternion passed to InitMovable is built.
        var euler = (creatureData.Rotation).ToEulerDegrees();
        euler.x = 0;
        euler.y = 0;
        Quaternion rot = Quaternion.Euler(euler);

        InitMovable(creatureData.Position, rot, height, baseRadius, headPos, scale, shaderRef);

        transform.position = creatureData.Position;

        _untransformedBaseCylinderBounds = untransformedBaseCylinderBounds;
        _untransformedCreatureCylinderBounds = untransformedCreatureCylinderBounds;
        
        // Hook points are local offsets taken from asset data, so they follow the piece's
        // transform and scale.
        _hookHead.localPosition = headPos;
        _hookHitTarget.localPosition = hitPos;
        _hookTorch.localPosition = torchPos;
        _hookSpellCast.localPosition = spellPos;
        
        _creatureBounds = creatureBounds;

        Creature = GetComponent<Creature>();
        Creature.Init(this, creatureData, assetIndexData.Icon);

        // Created before ApplyPropertyBlockAndCacheRenderers, which reads and writes through it.
        // The indicator's renderers become the initial Renderers array.
        _matBlock = new MaterialPropertyBlock();
        Renderers = ApplyPropertyBlockAndCacheRenderers(_indicator.gameObject);
        
        // Emotes that were active in the stored data are restarted as persistent timelines.
        for (int i = 0; i < creatureData.ActiveEmoteIds.Length; i++)
        {
            Creature.PlayPersistantTimeline(creatureData.ActiveEmoteIds[i]);
        }
    }

    private CreatureBoardAsset Init(CreatureDataV2 creatureData, ref CreatureData charData, ShaderStateRef shaderRef, int assetIndex)
    {
        // Stores the snapped scale for the active morph into creatureData before InitCommon reads
        // it, with the asset's default scale as the snapping reference.
        creatureData.SetScaleForMorph(creatureData.ActiveMorphIndex, CreatureDataV2.SnapScale(creatureData.GetScaleForMorph(creatureData.ActiveMorphIndex), charData.DefaultScale));
        
        PickableModelRenderers = new BList<Renderer>(1);
        PickableBaseRenderers = new BList<Renderer>(1);

        InitCommon(creatureData, charData.BaseRadius, charData.Height, charData.DefaultScale, charData.HeadPos, charData.TorchPos, charData.SpellPos, charData.HitPos, charData.BaseCylinderBounds, charData.ModelCylinderBounds, shaderRef, assetIndex, charData.CreatureBounds);

        _creatureLoaders = new AssetLoader[1];
        _creatureLoaders[0] = new GameObject("AssetLoader").AddComponent<AssetLoader>();

        // Two callbacks are awaited, one for the base and one for the single model. The count is
        // set before either loader's Init runs.
        _assetsStillToLoad = 2;
        _baseLoader.Init(this, _baseLoader.transform.parent, charData.BaseAsset.TakeView());
        _creatureLoaders[0].Init(this, _creatureRoot, charData.ModelAsset.TakeView());
        
        // Starts a transition from the container's current scale to the snapped creature scale,
        // and resizes the movement colliders.
        OnScaleChanged();
        return this;
    }

    private CreatureBoardAsset Init(CreatureDataV2 creatureData, ref PlaceableData placeableData, ShaderStateRef shaderRef, int assetIndex)
    {
        // Placeable assets lack creature dimensions, so the default scale, base radius, height and
        // cylinder bounds are derived from the placeable, and the hook positions from the height.
        CreatureDataFromPlaceableHelpers.DeriveDimensionsFromPlaceable(ref placeableData,
                                                                       out float defaultScale,
                                                                       out float baseRadius,
                                                                       out float height,
                                                                       out CreatureCylinderBounds untransformedBaseCylinderBounds,
                                                                       out CreatureCylinderBounds untransformedCreatureCylinderBounds);

        CreatureDataFromPlaceableHelpers.CalcKeyPositionsForPlaceable(height, out float3 headPos, out float3 torchPos, out float3 spellPos, out float3 hitPos);

        creatureData.SetScaleForMorph(0, CreatureDataV2.SnapScale(creatureData.GetScaleForMorph(0), defaultScale));

        int numAssets = placeableData.Assets.Length;

        PickableModelRenderers = new BList<Renderer>(numAssets);
        PickableBaseRenderers = new BList<Renderer>(1);

        // The unit cube at the origin is kept only when the scale is zero. Otherwise the collider
        // bounds are divided by scale: a size of (2, 4, 2) at scale 2 gives (1, 2, 1), and a
        // center y of 1.0 becomes (1.0 + 0.16) / 2 = 0.58.
        var bounds = new Bounds(Vector3.zero, Vector3.one);
        var scale = creatureData.GetScaleForMorph(creatureData.ActiveMorphIndex);

        if (scale == 0.0f)
        {
            Debug.LogError("Creature Scale is Zero, this should never be the case.");
        }
        else
        {
            var colliderBoundsBoundSize = placeableData.ColliderBoundsBound.size / scale;
            
            var center = placeableData.ColliderBoundsBound.center;
            center.y += 0.16f; // Because for some reason the prop is not offset by this fix to the model offset
            center /= scale;

            bounds = new Bounds(center, colliderBoundsBoundSize);
        }

        
        InitCommon(creatureData, baseRadius, height, defaultScale, headPos, torchPos, spellPos, hitPos, untransformedBaseCylinderBounds, untransformedCreatureCylinderBounds, shaderRef,  assetIndex, bounds);

        // The base and every placeable part are counted. The counter must be set before any Init,
        // in case a loader reports back right away.
        _assetsStillToLoad = numAssets + 1;
        // Placeables have no base asset of their own, so the default creature base is loaded.
        _baseLoader.Init(this, _baseLoader.transform.parent, CreatureManager.GetAssetLoaderDataForDefaultCreatureBase());

        // Every loader is created before any is initialized, so all array entries exist whenever a
        // callback searches _creatureLoaders.
        _creatureLoaders = new AssetLoader[numAssets];

        for (int i = 0; i < numAssets; i++)
        {
            _creatureLoaders[i] = new GameObject("AssetLoader").AddComponent<AssetLoader>();
        }

        // The counter was set above from the number of placeable parts plus the base. Each
        // callback decrements it once.
        for (int i = 0; i < numAssets; i++)
        {
            _creatureLoaders[i].Init(this, _creatureRoot, placeableData.Assets.TakeView(i));
        }
        
        // Places the model root from the placeable data and default scale, after the loaders have
        // been started.
        CreatureDataFromPlaceableHelpers.ApplyTransform(_creatureRoot.transform, placeableData, defaultScale);
        
        OnScaleChanged();
        return this;
    }

    #endregion Spawning

    #region Update

    protected override void Update()
    {
        base.Update();

        // Called every frame, but it only does work once, after all assets have loaded.
        SetupColliders();

        if (_scaleTransitionValue >= 1f)
        {
        }
        else
        {
            // Progress rises by twice the frame time, so a transition lasts about half a second:
            // at 0.016 s per frame it ends after 32 frames.
            _scaleTransitionValue += Time.deltaTime * 2f;
            if (_scaleTransitionValue >= 1f)
            {
                // The final step snaps exactly to the target rather than to a curve value, then
                // asks every selection collider to rebuild for the new size.
                _container.transform.localScale = new Vector3(_targetScale, _targetScale, _targetScale);
                for (int i = 0, c = SelectionColliders.Count; i < c; i++)
                {
                    SelectionColliders[i].RequestColliderRebuild();
                }
            }
            else
            {
                var scaleMod = _scaleTransitionCurve.Evaluate(_scaleTransitionValue);
                // The lerp is unclamped, so curve values above 1 or below 0 overshoot the target
                // or the start.
                _container.transform.localScale = new float3(Mathf.LerpUnclamped(_currentScale, _targetScale, scaleMod));
            }
        }
    }

    protected override void LateUpdate()
    {
        base.LateUpdate();
        // While flying, the flying indicator is refreshed each frame after the base late update.
        if (IsFlying)
        {
            SetFlyingIndicator();
        }
    }

    #endregion Update

    #region Interface Methods

    private void SetupColliders()
    {
        // Guarded so it runs once, and only after every loader has reported back.
        if (_hasSetUpColliders) return;

        if (_assetsStillToLoad != 0) return;

        _hasSetUpColliders = true;

        // The base's physics body is retargeted to this piece, and the base cylinder collider
        // joins the selection colliders when present.
        var baseCylCollider = BaseLoader.GetComponentInChildren<BouncePhysicsBody>();
        if (baseCylCollider != null)
        {
            baseCylCollider.ReplacePOI(this);
        }

        var baseCol = BaseLoader.GetComponentInChildren<BounceCylinderCollider>();
        
        if (baseCol != null)
        {
            SelectionColliders.Add(baseCol);
        }

        for (int j = 0; j < _creatureLoaders.Length; j++)
        {
            AssetLoader cLoader = _creatureLoaders[j];

            MeshFilter[] meshFilters = cLoader.gameObject.GetComponentsInChildren<MeshFilter>();

            for (int i = 0; i < meshFilters.Length; i++)
            {
                MeshFilter meshFilter = meshFilters[i];

                // Every mesh object under the model loaders is moved to layer 26, including meshes
                // that are skipped below.
                meshFilter.gameObject.layer = 26;
                
                if (meshFilter.mesh != null)
                {
                    // Mesh colliders need readable mesh data, so unreadable meshes are logged and
                    // get no collider.
                    if (!meshFilter.mesh.isReadable)
                    {
                        Debug.LogWarning("Creature.SetupColliders found mesh it could not convert as it was not readable." + $" BoardAssetId was {BoardAssetId}");
                        continue;
                    }
                    
                    
                    // Each readable mesh gets its own mesh collider and a physics body on the
                    // creature selection layer, linked back to this piece.
                    var cylColCreature = BounceMeshCollider.SpawnComponent(meshFilter.gameObject, false, meshFilter.sharedMesh, null);
                    BouncePhysicsBody.Spawn(meshFilter.transform, this, CreatureSelectionLayer, cylColCreature);
                    SelectionColliders.Add(cylColCreature);
                }
            }
        }
    }

    #endregion Interface Methods

    #region MovableBoardAsset Interface

    public void UpdateAssetIndex(int newIndex)
    {
        AssetIndex = newIndex;
    }

    protected override void OnFlyingEffectStart()
    {
        base.OnFlyingEffectStart();
        // Any running base tween is destroyed first, so the previous tween stops driving the base
        // scale.
        activeTween?.Destroy();
        // Shrinks the base from full size to zero over 0.2 s, then hides it.
        activeTween = Tweening.Tween.to(1f, 0f, 0.2f, Tweening.Tween.EaseType.easeInCubic, tween =>
        {
            float val = (float)tween.Value;
            _baseHolderTransform.transform.localScale = new float3(val);
        }, tween => { _baseHolderTransform.gameObject.SetActive(false); });
    }

    protected override void OnFlyingEffectEnding()
    {
        base.OnFlyingEffectEnding();
        // Triggers completion of any running base tween and hides the base. After 0.08 s the base
        // is shown again and grows from 0.4 to full size over 0.15 s.
        activeTween?.OnCompleteEvent();
        _baseHolderTransform.gameObject.SetActive(false);

        Tweening.Tween.delayedCall(0.08f, () =>
        {
            _baseHolderTransform.gameObject.SetActive(true);
            activeTween = Tweening.Tween.to(0.4f, 1f, 0.15f, Tweening.Tween.EaseType.easeInOutExpo, tween =>
            {
                float val = (float)tween.Value;
                _baseHolderTransform.transform.localScale = new float3(val);
            }, null);
        });
    }

    #endregion

    #region IBoardAsset Interface Methods

    public void PerformDeleteAssetNoSync()
    {
        // The `this != null` test uses Unity's overloaded comparison, so an already destroyed
        // component skips the cleanup.
        if (this != null && gameObject != null)
        {
            // Releases the legal placement data and clears the shader reference before the
            // GameObject is deactivated and destroyed.
            _legalPlacement.Dispose();
            ShaderStateRef = default;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    }

    #endregion IBoardAsset Interface Methods

    public void RequestDelete()
    {
        // Deletion goes through CreatureManager with both the creature id and the unique id,
        // rather than destroying the object here.
        CreatureManager.DeleteCreature(this.Creature.CreatureId, this.Creature.UniqueId);
    }

    protected override void OnLocalPickup()
    {
        MovableManager.Pickup(this);
        // Only BounceColliders on this GameObject itself are disabled while held, not those on
        // children such as the selection mesh colliders.
        foreach (BounceCollider col in GetComponents<BounceCollider>())
        {
            col.enabled = false;
        }
    }

    protected override void OnLocalDrop(Vector3 dropDest, float height)
    {
        MovableManager.Drop(this, dropDest, height);
        foreach (BounceCollider col in GetComponents<BounceCollider>())
        {
            col.enabled = true;
        }
    }

    /// <summary>
    /// Looks for a legal spot near the current position by testing three points raised BaseRadius +
    /// 0.05: two diagonal 0.1 offsets and the center, each with 0.65 and 0.8 of BaseRadius. With
    /// BaseRadius 1 the points sit 1.05 up. The piece then drops onto the latest legal result, with
    /// the current height as drop height.
    /// </summary>
    public void DropAtCurrentLocation()
    {
        var currentPos = transform.position;
        _legalPlacement.Init(currentPos, _physBody.Id);

        var radialOffset = new Vector3(0.1f, BaseRadius + 0.05f, 0.1f);
        _legalPlacement.UpdateLegalCheck(currentPos + radialOffset, BaseRadius * 0.65f, BaseRadius * 0.8f);

        radialOffset = new Vector3(-0.1f, BaseRadius + 0.05f, -0.1f);
        _legalPlacement.UpdateLegalCheck(currentPos + radialOffset, BaseRadius * 0.65f, BaseRadius * 0.8f);

        radialOffset = new Vector3(0f, BaseRadius + 0.05f, 0f);
        _legalPlacement.UpdateLegalCheck(currentPos + radialOffset, BaseRadius * 0.65f, BaseRadius * 0.8f);

        var legalPos = _legalPlacement.GetMostCurrentLegal();
        Drop(legalPos, currentPos.y);
    }
    
    public void OnScaleChanged()
    {
        // The new target is the creature scale snapped against the default scale. The start is
        // read from the container's x scale, so an interrupted transition restarts from the
        // displayed size.
        var newScale = CreatureDataV2.SnapScale(Creature.Scale, _defaultScale);
        _currentScale = _container.transform.localScale.x;
        _targetScale = newScale;
        _scaleTransitionValue = 0;

        // Colliders take the final size at once: height times target scale, and 0.8 of the radius
        // times target scale.
        UpdateColliders(_height * _targetScale, _radius * 0.8f * _targetScale);
    }
    
    #region Highlightable Interface

    private void SetFlyingIndicator()
    {
        if (IsFlying && _flyingIndicator != null)
        {
            // Shown only with a valid shader reference, when the piece has dropped in and is
            // outside every hide volume.
            var shouldShow = ShaderStateRef.IsValid && ShaderStateRef.State.DropInDirectionIsIn && ShaderStateRef.State.HideVolumeState == 0;
            _flyingIndicator.UpdateIndicators(shouldShow);
        }
    }

    #endregion Highlightable Interface

    #region Lighting

    public void UpdateLightState()
    {
        EnableLights(IsVisible);
    }

    private void EnableLights(bool value)
    {
        // Destroyed lights are removed in place. The index steps back so that the element shifted
        // into slot i is not skipped.
        for (int i = 0; i < _lights.Count; i++)
        {
            if (_lights[i] == null)
            {
                _lights.RemoveAt(i);
                i--;
                continue;
            }

            _lights[i].enabled = value;
        }
    }

    #endregion Lighting

    #region Shader Helpers

    /// <summary>
    /// Without a valid shader state, the piece counts as dropped in, and the two helpers below
    /// report no hide volume and not hidden.
    /// </summary>
    private bool GetHasDroppedIn()
    {
        if (!ShaderStateRef.IsValid)
        {
            return true;
        }

        return ShaderStateRef.State.DropInDirectionIsIn;
    }

    private byte GetHideVolumeMask()
    {
        if (!ShaderStateRef.IsValid)
        {
            return 0;
        }

        return ShaderStateRef.State.HideVolumeState;
    }
    
    private bool GetExplicitlyHidden()
    {
        if (!ShaderStateRef.IsValid)
        {
            return false;
        }

        return ShaderStateRef.State.ExplicitlyHidden;
    }

    /// <summary>
    /// Hands out the reference even when it is invalid; the return value tells the caller whether
    /// to use it.
    /// </summary>
    public bool TryGetShaderState(out ShaderStateRef shaderId)
    {
        shaderId = ShaderStateRef;
        return ShaderStateRef.IsValid;
    }

    #endregion Shader Helpers

    #region Ray Cylinder

    /// <summary>
    /// Tests a ray against a finite capped cylinder given in local space. The axis and radius are
    /// moved to world space by the 3x3 part, with the radius taken from the local x direction. It
    /// solves the quadratic for the infinite cylinder, and no real root means a miss.
    /// </summary>
    private static bool RayIntersectsCreatureCylinderBounds(in Ray ray, in CreatureCylinderBounds cyl, float4x4 localToWorld)
    {
        var rotationOnlyLocalToWorld = new float3x3(localToWorld);
        var cylinderWorldBottom = math.mul(localToWorld, new float4(cyl.BottomCenter, 1.0f)).xyz;

        var radiusSqWorld = math.lengthsq(math.mul(rotationOnlyLocalToWorld, new float3(cyl.Radius, 0.0f, 0.0f)));

        float3 r1 = ray.origin;
        float3 rd = ray.direction;

        var cylinderWorldAxis = math.mul(rotationOnlyLocalToWorld, new float3(0.0f, cyl.Height, 0.0f));
        var delta = r1 - cylinderWorldBottom;
        var k2 = math.dot(cylinderWorldAxis, cylinderWorldAxis);
        var kd = math.dot(cylinderWorldAxis, rd);
        var kdelta = math.dot(cylinderWorldAxis, delta);

        // Quantities are scaled by k2, the squared axis length, so the axis needs no normalizing.
        // A hit whose projection along the axis lies between 0 and k2 is on the side wall.
        var kk2 = k2 - kd * kd;
        var kddelta = k2 * math.dot(delta, rd) - kdelta * kd;
        var cc = k2 * math.dot(delta, delta) - kdelta * kdelta - radiusSqWorld * k2;
        var det = kddelta * kddelta - kk2 * cc;

        if (det < 0.0f)
        {
            return false;
        }

        det = math.sqrt(det);

        var delt0 = (-kddelta - det) / kk2;
        var axisDis = kdelta + delt0 * kd;

        if (axisDis > 0.0f && axisDis < k2)
        {
            return true;
        }

        // Otherwise the ray is tested against the cap on the side where it left the wall: the
        // bottom when the projection is negative, else the top. A hit needs the point to lie
        // within the cap's radius.
        delt0 = ((axisDis < 0.0f ? 0.0f : (k2)) - kdelta) / kd;

        return math.abs(kddelta + kk2 * delt0) < det;
    }

    /// <summary>
    /// Draws, in yellow, the same world-space cylinder that the ray test uses.
    /// </summary>
    private static void DebugDrawCylinder(CreatureCylinderBounds cyl, float4x4 localToWorld)
    {
        var cylinderWorldBottom = math.mul(localToWorld, new float4(cyl.BottomCenter, 1.0f)).xyz;
        var rotationOnlyLocalToWorld = new float3x3(localToWorld);
        var cylinderWorldAxis = math.mul(rotationOnlyLocalToWorld, new float3(0.0f, cyl.Height, 0.0f));
        var cylinderWorldRadius = math.mul(rotationOnlyLocalToWorld, new float3(cyl.Radius, 0.0f, 0.0f));

        DebugExtension.DebugCylinder(cylinderWorldBottom, cylinderWorldBottom + cylinderWorldAxis, Color.yellow, math.length(cylinderWorldRadius), 0.0f);
    }

    #endregion Ray Cylinder
    
    /// <summary>
    /// Each renderer's existing block is read first, so shader-state values already in it are kept
    /// while _baseIndex is set. The flying indicator gets the same index.
    /// </summary>
    public void SetBaseColorWithIndex(int index)
    {
        var renderers = Renderers;

        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].GetPropertyBlock(_matBlock);
            _matBlock.SetInt(BaseIndex, index);
            renderers[i].SetPropertyBlock(_matBlock);
        }

        FlyingIndicator.SetBaseColorIndex(index);
    }

    /// <summary>
    /// Performs the same writes as SetBaseColorWithIndex.
    /// </summary>
    public void PreviewBaseColorWithIndex(int index)
    {
        var renderers = Renderers;

        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].GetPropertyBlock(_matBlock);
            _matBlock.SetInt(BaseIndex, index);
            renderers[i].SetPropertyBlock(_matBlock);
        }

        FlyingIndicator.SetBaseColorIndex(index);
    }

    #region Asset Loading

    public void HandleLoadedAsset(AssetLoader loader, GameObject go)
    {
        // The loader's identity decides whether the new renderers count as base or model renderers
        // for picking. A loader that matches neither still adds renderers and still counts down.
        bool isBase = loader == _baseLoader;
        bool isCreaturePart = _creatureLoaders != null && _creatureLoaders.IndexOf(loader) != -1;

        // Lights, inactive ones included, are recorded and switched off until loading ends.
        foreach (var light in go.GetComponentsInChildren<Light>(true))
        {
            _lights.Add(light);
            light.enabled = false;
        }

        var prevRenderers = Renderers;
        var newRenderers = ApplyPropertyBlockAndCacheRenderers(go);
        // Renderers is replaced by a new array holding the old entries followed by the new ones.
        Renderers = new Renderer[prevRenderers.Length + newRenderers.Length];
        Array.Copy(prevRenderers, Renderers, prevRenderers.Length);
        Array.Copy(newRenderers, 0, Renderers, prevRenderers.Length, newRenderers.Length);

        if (isBase)
        {
            PickableBaseRenderers.AddRange(newRenderers);
        }
        else if (isCreaturePart)
        {
            PickableModelRenderers.AddRange(newRenderers);
        }

        // Each callback counts down once. Reaching zero runs the completion steps below, and the
        // next Update then builds the colliders.
        _assetsStillToLoad--;

        // Finished loading
        if (_assetsStillToLoad == 0)
        {
            var creatureGuid = Creature.CreatureId;

            // Hide volume, party perception and visibility are refreshed for the now complete
            // piece before its lights follow visibility.
            CreatureManager.ForceUpdateIsInsideHideVolume(creatureGuid);
            CreatureManager.MaybeUpdatePerceptionForParty(Creature.LastPlacedPosition, Creature.LastPlacedPosition);

            CreatureManager.RequestApplyVisibility(creatureGuid);
            EnableLights(IsVisible);
            // If asset is being dropped in, toggle the executed status off so it plays the drop in animation
            var board = BoardSessionManager.Board;
            if (board != null)
            {
                ShaderState.ResetDropInTime(ref ShaderStateRef.RefToState(), board.Time);
            }
            
            // The base color is reapplied once all renderers exist.
            Creature.UpdateBaseColorIndex();
        }
    }
    
    private Renderer[] ApplyPropertyBlockAndCacheRenderers(GameObject gameObject)
    {
        // Includes inactive children, so renderers on hidden objects also get the shader state.
        var renderers = gameObject.GetComponentsInChildren<Renderer>(true);

        for (int i = 0; i < renderers.Length; ++i)
        {
            var r = renderers[i];
            if (r != null)
            {
                // Reading the block first keeps its existing properties; the shader state
                // reference then writes its values into it.
                r.GetPropertyBlock(_matBlock);
                ShaderStateRef.ApplyToMaterialPropertyBlock(_matBlock);
                r.SetPropertyBlock(_matBlock);
                if (r.name.StartsWith("mesh_bottomFlyingBase"))
                {
                    r.GetPropertyBlock(_matBlock);
                }
            }
        }

        return renderers;
    }

    #endregion Loading
}

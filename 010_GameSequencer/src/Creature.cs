/*
 * Wraps one creature on the board: it keeps the latest CreatureDataV2 snapshot, exposes its fields
 * as properties, and when a new snapshot arrives it compares it with the old one and sends only
 * the changed parts to the board asset, CreaturePresenter and CreatureManager. Visuals are driven
 * from here as well: a torch object created on demand, selection and hover glow, a global
 * availability shader value, and action timelines that are instantiated once per prefab and
 * reused. Attacks store a target and play a timeline, and AttackTargetCreature later plays the
 * impact effects. The nested LegalPlacement class runs physics queries during a drag to track the
 * last legal drop point; it owns native buffers and must be disposed.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Tweening;
using Unity.Mathematics;
using Unity.Entities;
using UnityEngine;
using static BouncePhysics;
using Random = UnityEngine.Random;
using Bounce.BlobAssets;
using Unity.Collections;
using Unity.Physics;
using Material = UnityEngine.Material;
using SphereCollider = Unity.Physics.SphereCollider;

public class Creature : MonoBehaviour
{
    /// <summary>
    /// Static, so one global shader float is shared by every creature rather than set per instance.
    /// </summary>
    public static class AvailabilityShader
    {
        private static readonly int GCreatureAvailability = Shader.PropertyToID("G_CreatureAvailability");
        private static float _currentValue = 1f;
        private static Tween _tween;

        /// <summary>
        /// Any running tween is destroyed first so two tweens never write the global at once. Each
        /// new tween starts from the stored current value, not from 0 or 1. Example: if a fade
        /// toward 0 has reached 0.6 and this is called with true, the new tween runs from 0.6 to 1
        /// over 0.2 seconds.
        /// </summary>
        public static void SetAvailabilityShader(bool value)
        {
            _tween?.Destroy();
            _tween = Tween.to(_currentValue, value ? 1f : 0f, .2f, Tween.EaseType.easeOutCubic,
                tween =>
                {
                    // The value is stored on every tick so a later call can resume from the exact
                    // point reached.
                    _currentValue = (float)tween.Value;
                    Shader.SetGlobalFloat(GCreatureAvailability, _currentValue);
                });
        }
    }

    public static bool SnapToGrid;

    public readonly NGuid PartyId;
    /// <summary>
    /// Maps each timeline prefab to the single copy instantiated under this creature, so repeated
    /// plays reuse that copy instead of spawning new ones.
    /// </summary>
    private readonly Dictionary<ActionTimeline, ActionTimeline> _instanceDictionary = new Dictionary<ActionTimeline, ActionTimeline>();

    public CreatureGuid TargetCreature;
    public float3 TargetPosition;
    public CreatureBoardAsset BoardAsset;

    [SerializeField] private List<IndicatorGlowfader> _ownerIndicator = new List<IndicatorGlowfader>();
    private GameObject _torch;
    [SerializeField] private TMPro.TextMeshPro _text;
    [SerializeField] private Transform _tongue;
    [SerializeField] private Transform _head;

    [SerializeField] private AudioEvent _audioHitBoardHard;
    [SerializeField] private AudioEvent _audioHitSword;
    [SerializeField] private AudioEvent _audioHitArrow;

    [SerializeField] private ActionTimeline _attackPlayable;
    [SerializeField] private ActionTimeline _knockdown;
    [SerializeField] private ActionTimeline _magicMissilePlayable;

    [SerializeField]
    private AnimationCurve chatWobble;

    [SerializeField] private Material _baseGlowMaterial;

    [SerializeField] private Animator _animator;

    public string AnimationName = "";
    private IndicatorGlowfader _baseGlowIndicator;
    /// <summary>
    /// Lazily searches the board asset's base loader for the first IndicatorGlowfader, including
    /// inactive children, and gives its renderer the base glow material. The result is cached only
    /// when one is found. While BoardAsset is null, or no indicator exists, the search is repeated
    /// on every access.
    /// </summary>
    private IndicatorGlowfader BaseGlowIndicator
    {
        get
        {
            if (_baseGlowIndicator != null) return _baseGlowIndicator;
            if (BoardAsset == null) return null;
            _baseGlowIndicator = BoardAsset.BaseLoader.GetComponentInChildren<IndicatorGlowfader>(true);

            if(_baseGlowIndicator != null)
                _baseGlowIndicator.GetComponent<Renderer>().sharedMaterial = _baseGlowMaterial;

            return _baseGlowIndicator;
        }
    }
    public Animator Animator => _animator;

    public void UpdateBaseColorIndex()
    {
        BoardAsset.SetBaseColorWithIndex(_mostRecentCreatureData.BaseColorIndex.Index);
    }
    /// <summary>
    /// These properties read the stored snapshot, so until Init has run they return that struct's
    /// default field values.
    /// </summary>
    public int CurrentBaseColorIndex => _mostRecentCreatureData.BaseColorIndex.Index;
    public Color FactionColor { get; private set; } = BounceColors.blue;
    public Sprite Portrait { get; private set; }
    public CreatureGuid CreatureId => _mostRecentCreatureData.CreatureId;
    public CreatureStat Hp => _mostRecentCreatureData.Hp;
    public CreatureStat Stat0 => _mostRecentCreatureData.Stat0;
    public CreatureStat Stat1 => _mostRecentCreatureData.Stat1;
    public CreatureStat Stat2 => _mostRecentCreatureData.Stat2;
    public CreatureStat Stat3 => _mostRecentCreatureData.Stat3;
    public string Name { get; private set; }
    public string Link => _mostRecentCreatureData.Link;
    public bool TorchEnabled => _mostRecentCreatureData.TorchState;
    public bool IsUnique => _mostRecentCreatureData.IsUnique;
    public UniqueCreatureGuid UniqueId => _mostRecentCreatureData.UniqueId;
    public float3 LastPlacedPosition => _mostRecentCreatureData.Position;
    public bool IsExplicitlyHidden => _mostRecentCreatureData.ExplicitlyHidden;
    /// <summary>
    /// This is the scale of the currently active morph, not one fixed scale value.
    /// </summary>
    public float Scale => _mostRecentCreatureData.GetScaleForMorph(_mostRecentCreatureData.ActiveMorphIndex);
    public bool Flying => _mostRecentCreatureData.Flying;

    #region Public Methods
    /// <summary>
    /// Maps the enum to the board asset's hook transforms. Values outside the four listed cases
    /// return null.
    /// </summary>
    public Transform GetHook(HookTransform hook)
    {
        switch (hook)
        {
            case HookTransform.HEAD:
                return BoardAsset.HookHead;
            case HookTransform.SPELL:
                return BoardAsset.HookSpellCast;
            case HookTransform.HIT:
                return BoardAsset.HookHitTarget;
            case HookTransform.TORCH:
                return BoardAsset.HookTorch;
            default:
                return null;
        }
    }

    /// <summary>
    /// Rejects a default id before any state is stored. The snapshot stored here is the baseline
    /// that OnCreatureDataChanged compares against, so this must run first. Flying and the flying
    /// indicator's hidden state are applied directly because no earlier snapshot exists to compare
    /// with.
    /// </summary>
    public void Init(CreatureBoardAsset boardAsset, CreatureDataV2 data, Sprite icon)
    {
        if (data.CreatureId == default)
        {
            throw new Exception("Creature.Init somehow received an empty guid,should have been handled by CreatureBoardAsset");
        }

        _transform = transform;
        _mostRecentCreatureData = data;
        Name = CreatureManager.AliasOrAssetName(data);
        BoardAsset = boardAsset;
        Portrait = icon;

        boardAsset.EnableFlying(data.Flying);
        boardAsset.FlyingIndicator.HideIndicator(data.ExplicitlyHidden);
    }

    /// <summary>
    /// Replaces the snapshot first, then runs one block for each field that differs, so an update
    /// with identical data triggers nothing. Several blocks can fire on the same call.
    /// </summary>
    public void OnCreatureDataChanged(in CreatureDataV2 data)
    {
        if (data.CreatureId == default)
        {
            throw new Exception("Creature.OnCreatureDataChanged recieved an empty guid");
        }

        var old = _mostRecentCreatureData;
        _mostRecentCreatureData = data;
        // The alias and link checks are independent, so changing both calls UpdateIndicator twice.
        if (old.Alias != data.Alias)
        {
            Name = CreatureManager.AliasOrAssetName(data);
            CreaturePresenter.UpdateIndicator(BoardAsset);
        }

        if (old.Link != data.Link)
        {
            CreaturePresenter.UpdateIndicator(BoardAsset);
        }

        // Uses exact float3 equality, so any tiny movement counts as a position change and
        // triggers both the position tracking and the perception update.
        if (!old.Position.Equals(data.Position))
        {
            CreatureManager.TrackCreaturePositionChange();
            CreatureManager.MaybeUpdatePerceptionForParty(old.Position, data.Position);
        }

        // A change to either the torch flag or the hidden flag re-evaluates both the torch and the
        // lights.
        if (old.TorchState != data.TorchState || old.ExplicitlyHidden != data.ExplicitlyHidden)
        {
            OnVisibilityChanged();
        }

        // Only the active morph's scale is compared, so switching to another morph that has the
        // same scale does not call OnScaleChanged.
        if (!old.GetScaleForMorph(old.ActiveMorphIndex).Equals(data.GetScaleForMorph(data.ActiveMorphIndex)))
        {
            BoardAsset.OnScaleChanged();
        }

        if (old.Flying != data.Flying)
        {
            BoardAsset.EnableFlying(data.Flying);
        }

        if (old.ExplicitlyHidden != data.ExplicitlyHidden)
        {
            BoardAsset.FlyingIndicator.HideIndicator(data.ExplicitlyHidden);
        }

        if (old.BaseColorIndex.Index != data.BaseColorIndex.Index)
        {
            BoardAsset.SetBaseColorWithIndex(data.BaseColorIndex.Index);
        }

        // The branch is picked by which list is longer. Each id that disappears jumps its timeline
        // to state 2, and each new id jumps to state 0. Example: old [A, B] and new [B] plays A at
        // state 2.
        if (old.ActiveEmoteIds.Length > data.ActiveEmoteIds.Length)
        {
            var currentArray = old.ActiveEmoteIds;
            var newArray = data.ActiveEmoteIds;
            for (var i = 0; i < currentArray.Length; ++i)
            {
                if (!newArray.Contains(currentArray[i]))
                {
                    PlayPersistantTimeline(currentArray[i], 2);
                }
            }
        }
        else if (old.ActiveEmoteIds.Length < data.ActiveEmoteIds.Length)
        {
            var currentArray = old.ActiveEmoteIds;
            var newArray = data.ActiveEmoteIds;
            for (var i = 0; i < newArray.Length; ++i)
            {
                if (!currentArray.Contains(newArray[i]))
                {
                    PlayPersistantTimeline(newArray[i], 0);
                }
            }
        }
    }

    /// <summary>
    /// The torch is updated first, then the board asset refreshes its lights.
    /// </summary>
    public void OnVisibilityChanged()
    {
        UpdateTorchState();

        BoardAsset.UpdateLightState();
    }
    #endregion

    #region Unity Methods
    /// <summary>
    /// Hover glow lasts only while Hover keeps resetting the timer. About 0.2 seconds after the
    /// last call, the glow goes back to the selection state: it stays lit if the creature is
    /// selected and turns off otherwise.
    /// </summary>
    void Update()
    {
        _hoverTimer += Time.deltaTime;
        if (_hoverTimer > .2f && _hover)
        {
            _hover = false;
            SetGlow(_selected, FactionColor);
        }
    }
    #endregion

    #region Creature Visuals

    /// <summary>
    /// The torch exists only while the board asset is visible and the data's torch flag is set.
    /// </summary>
    private void UpdateTorchState()
    {
        SetTorchState(BoardAsset.IsVisible && _mostRecentCreatureData.TorchState);
    }

    /// <summary>
    /// The torch is loaded from Resources once, parented to the torch hook at local zero, and made
    /// active only if the board asset is active in the hierarchy. If the hook is missing, a warning
    /// is logged and the instance stays unparented. Turning the torch off destroys it and clears
    /// the field, so the next enable creates a fresh one.
    /// </summary>
    private void SetTorchState(bool value)
    {
        if (value)
        {
            if (_torch == null)
            {
                _torch = Instantiate((GameObject)Resources.Load("CreatureTorch"));
                if (_torch != null && BoardAsset != null && BoardAsset.HookTorch != null)
                {
                    Transform hook = BoardAsset.HookTorch;
                    Transform torchTransform = _torch.transform;
                    torchTransform.SetParent(hook != null ? hook : _torch.transform, false);
                    torchTransform.localPosition = Vector3.zero;
                    _torch.SetActive(BoardAsset.gameObject.activeInHierarchy);
                }
                else
                {
                    Debug.LogWarning($"Unexpected null in SetTorchState for {Name}: _torch={_torch} " +
                                     $"BoardAsset={BoardAsset} HookTorch={BoardAsset.HookTorch}");
                }
            }
        }
        else
        {
            if (_torch != null)
            {
                Destroy(_torch);
                _torch = null;
            }
        }
    }

    #endregion

    #region Actions Emotes
    /// <summary>
    /// The prefab is deactivated before it is cloned, so the clone is also created inactive. That
    /// lets Setup bind this creature before the clone's Awake and OnEnable run on activation. The
    /// prefab itself is left inactive afterwards. A null prefab, for example an unknown name,
    /// returns null and caches nothing.
    /// </summary>
    private ActionTimeline GetActionTimeline(ActionTimeline timelinePrefab)
    {
        if (timelinePrefab == null) return null;

        if (_instanceDictionary.ContainsKey(timelinePrefab))
        {
            return _instanceDictionary[timelinePrefab];
        }

        timelinePrefab.gameObject.SetActive(false);
        var newTimeline = Instantiate(timelinePrefab, transform, false);
        newTimeline.Setup(this);
        newTimeline.gameObject.SetActive(true);
        _instanceDictionary.Add(timelinePrefab, newTimeline);

        return newTimeline;
    }

    public bool IsPersistantEmoteEnabled(NGuid id)
    {
        return _mostRecentCreatureData.ActiveEmoteIds.Contains(id);
    }

    /// <summary>
    /// The handler is removed and then added again, so playing the same timeline repeatedly still
    /// leaves exactly one subscription.
    /// </summary>
    private void PlayActionTimeline(string name)
    {
        var actionTimeline = GetActionTimeline(ActionTimelineDatabase.GetActionPrefab(name));
        if (actionTimeline != null)
        {
            actionTimeline.Play();
            actionTimeline.OnActionEnd -= OnActionTimelineFinished;
            actionTimeline.OnActionEnd += OnActionTimelineFinished;
        }
    }

    /// <summary>
    /// The handler removes itself from the timeline that finished. Then each active persistent
    /// emote whose timeline asks to be reapplied, and whose JumpToStateIndex is 1 or less, is
    /// jumped back to state 1.
    /// </summary>
    private void OnActionTimelineFinished(ActionTimeline timeline)
    {
        timeline.OnActionEnd -= OnActionTimelineFinished;

        var activeTimelines = _mostRecentCreatureData.ActiveEmoteIds;
        for (int i = 0; i < activeTimelines.Length; i++)
        {
            var timelineP = GetActionTimeline(ActionTimelineDatabase.GetActionPrefab(activeTimelines[i]));
            if (timelineP.ShouldReapplyOnOtherEmoteFinish && timelineP.JumpToStateIndex <= 1)
            {
                timelineP.JumpToState(1);
            }
        }
    }

    /// <summary>
    /// The states this class uses are 0 when an emote is added, 2 when it is removed, and 1 for
    /// reapplying. An unknown id resolves to null and does nothing.
    /// </summary>
    public void PlayPersistantTimeline(NGuid nguid, int state = 0)
    {
        var p = GetActionTimeline(ActionTimelineDatabase.GetActionPrefab(nguid));
        if (p != null)
        {
            p.JumpToState(state);
        }
    }
    #endregion

    #region TextBubble
    /// <summary>
    /// Hires a bubble from TextBubbleManager, anchors it to the tongue transform, and shows the
    /// text with two fixed colors.
    /// </summary>
    public void Speak(string text)
    {
        SingletonBehaviour<TextBubbleManager>.Instance.Hire()
            .Setup(_tongue, text, Color.white, new Color(.4f, .3f, .5f, 1f));
    }
    #endregion

    #region RPCs

    /// <summary>
    /// Plays nothing locally; the name is passed to CreaturePresenter. Local playback happens in
    /// RPC_StartEmote.
    /// </summary>
    public void PlayEmote(string name)
    {
        CreaturePresenter.StartEmote(this, name);
    }

    /// <summary>
    /// Whether to add or remove is decided from the current snapshot. Neither path plays a timeline
    /// here; the visual change comes from OnCreatureDataChanged once the emote list in the data
    /// changes.
    /// </summary>
    public void ToggleStatusEmote(ActionTimeline actionTimeline)
    {
        if (_mostRecentCreatureData.ActiveEmoteIds.Contains(actionTimeline.ActionTimelineId))
        {
            RemoveStatusEmote(actionTimeline);
        }
        else
        {
            AddStatusEmote(actionTimeline);
        }
    }

    private void AddStatusEmote(ActionTimeline actionTimeline)
    {
        CreatureManager.AddPersistentEmote(CreatureId, actionTimeline.ActionTimelineId);
    }

    private void RemoveStatusEmote(ActionTimeline actionTimeline)
    {
        CreatureManager.RemovePersistentEmote(CreatureId, actionTimeline.ActionTimelineId);
    }

    public void StartEmote()
    {
        CreaturePresenter.StartEmote(this, AnimationName);
    }

    public void StartTargetEmote(Creature target, string emoteName)
    {
        CreaturePresenter.StartEmoteTarget(this, target, emoteName);
    }

    public void RPC_StartEmote(string anim)
    {
        PlayActionTimeline(anim);
    }

    /// <summary>
    /// The victim and impact position are stored for AttackTargetCreature. The attack timeline is
    /// looked up by the serialized prefab's name.
    /// </summary>
    public void Attack(CreatureGuid victimGuid, float3 position)
    {
        TargetCreature = victimGuid;
        TargetPosition = position;

        var anim = _attackPlayable.name;
        PlayActionTimeline(anim);

    }

    /// <summary>
    /// The impact direction runs from this creature to the target asset's position. Nothing happens
    /// if there is no target or the presenter has no asset for it.
    /// </summary>
    public void AttackTargetCreature()
    {
        if (TargetCreature != default && CreaturePresenter.TryGetAsset(TargetCreature, out var r))
        {
            AttackTargetCreature(r.transform.position - transform.position);
        }
    }

    /// <summary>
    /// Dust is spawned at this creature's feet, raised 0.02, with the hard board-hit sound. More
    /// dust is spawned at the stored TargetPosition, raised 0.2, rather than at the asset's current
    /// position. The target is cleared at the end, so a second call does nothing until Attack sets
    /// a new target.
    /// </summary>
    public void AttackTargetCreature(Vector3 impactDir)
    {
        if (TargetCreature != default)
        {
            EffectManager.PlayEffect("CircleDust", new Vector3(transform.position.x, transform.position.y + 0.02f, transform.position.z));
            AudioManager.Play(_audioHitBoardHard, transform.position);
            EffectManager.PlayEffect("CircleDust", new Vector3(TargetPosition.x, TargetPosition.y + .2f, TargetPosition.z));

            if (CreaturePresenter.TryGetAsset(TargetCreature, out var asset))
            {
                asset.TiltPiece(impactDir.normalized);
            }

            TargetCreature = default;
        }
    }

    /// <summary>
    /// Index -1 is Hp and indices 0 to 3 are Stat0 to Stat3. Any other index logs an error and
    /// returns a default CreatureStat.
    /// </summary>
    public CreatureStat GetStatByIndex(int index)
    {
        switch (index)
        {
            case -1: return Hp;
            case 0: return Stat0;
            case 1: return Stat1;
            case 2: return Stat2;
            case 3: return Stat3;
        }

        Debug.LogError("Invalid state index:" + index);
        return new CreatureStat();
    }
    #endregion

    private bool _selected;
    /// <summary>
    /// Set by the first SetFactionColor call and never cleared in this class, so Select sends the
    /// default blue at most once.
    /// </summary>
    private bool _factionChanged;
    private bool _hover;
    private float _hoverTimer;

    private CreatureDataV2 _mostRecentCreatureData;

    private Transform _transform;

    #region Selection & Hover
    /// <summary>
    /// SetFactionColor only asks the presenter to sync the color. FactionColor itself changes in
    /// RPC_SyncFactionColor, so the glow here uses whatever value is current at that moment.
    /// </summary>
    public void Select()
    {
        if (!_factionChanged)
            SetFactionColor(BounceColors.blue);
        SetGlow(true, FactionColor);
        _selected = true;
    }

    public void Deselect()
    {
        SetGlow(false, FactionColor);
        _selected = false;
    }

    /// <summary>
    /// Must be called repeatedly, for example every frame under the cursor, because Update turns
    /// the hover glow off once 0.2 seconds pass without a call.
    /// </summary>
    public void Hover()
    {
        _hover = true;
        _hoverTimer = 0f;
        SetGlow(true, FactionColor);
    }

    /// <summary>
    /// Reading BaseGlowIndicator triggers its lazy lookup; the cached field is then used for the
    /// actual Glow call.
    /// </summary>
    public void SetGlow(bool value, Color color)
    {
        for (var i = 0; i < _ownerIndicator.Count; i++)
            _ownerIndicator[i].Glow(value, color);

        if (BaseGlowIndicator != null)
            _baseGlowIndicator.Glow(value, color);
    }

    public void SetFactionColor(Color color)
    {
        _factionChanged = true;
        CreaturePresenter.SyncFactionColor(this, color);
    }

    /// <summary>
    /// The vector's x, y and z become red, green and blue, and alpha is always set to 1.
    /// </summary>
    public void RPC_SyncFactionColor(Vector3 color)
    {
        FactionColor = new Color(color.x, color.y, color.z, 1f);
    }
    #endregion

    #region Targets
    /// <summary>
    /// A serialized choice of whose hook to use, this creature or its current TargetCreature, plus
    /// which hook.
    /// </summary>
    [Serializable]
    public class Targets
    {
        public enum Who
        {
            Me,
            Them,
        }

        public Who target;
        public HookTransform hook;
    }

    public enum HookTransform
    {
        HEAD,
        SPELL,
        HIT,
        TORCH
    }

    /// <summary>
    /// Me always succeeds. Them succeeds only when the presenter resolves TargetCreature to an
    /// asset, which is not the case after AttackTargetCreature has cleared it.
    /// </summary>
    public bool TryGetCreatureFromTarget(Targets target, out Creature creature)
    {
        if (target.target == Targets.Who.Me)
        {
            creature = this;
            return true;
        }

        if (CreaturePresenter.TryGetAsset(TargetCreature, out var r))
        {
            creature = r.Creature;
            return true;
        }

        creature = null;
        return false;
    }

    /// <summary>
    /// When the target cannot be resolved, this logs a warning and falls back to this creature's
    /// own hook. The result can still be null for a hook that GetHook does not map.
    /// </summary>
    public Transform GetTransformFromTarget(Targets target)
    {
        if (target.target == Targets.Who.Me)
        {
            return GetHook(target.hook);
        }

        if (CreaturePresenter.TryGetAsset(TargetCreature, out var r))
        {
            return r.Creature.GetHook(target.hook);
        }
        Debug.LogWarning($"Could not find target Creature, casting on self instead");
        return GetHook(target.hook);
    }
    #endregion
    /// <summary>
    /// Tracks where a dragged creature may be dropped. Call Init at the start of each drag, call
    /// UpdateLegalCheck on each update, and read GetMostCurrentLegal for the result. The
    /// constructor allocates persistent native buffers that only Dispose frees.
    /// </summary>
    public class LegalPlacement : IDisposable
    {
        private readonly CollisionFilter _tileAndMatQuery;
        private readonly CollisionFilter _creatureQuery;
        /// <summary>
        /// These fixed-size buffers of 20 entries receive the creature overlap results.
        /// </summary>
        private NativeArray<HitInfo> _hits;
        private NativeArray<RigidBody> _hitBodies;
        /// <summary>
        /// Holds the sphere-collider creatures found in the current update. A count of exactly 1
        /// enables the sidestep search.
        /// </summary>
        private NativeList<LegalCheckSphere> _sphereColliders;

        /// <summary>
        /// Records whether the previous update was legal, so the rollback to _previousPosition
        /// happens only on the change from legal to illegal.
        /// </summary>
        private bool _isLegal = true;
        private float3 _lastLegal = float3.zero;
        /// <summary>
        /// Holds the ground point found in the previous successful update.
        /// </summary>
        private float3 _previousPosition;

        /// <summary>
        /// One-shot flag: when set, the first ground hit replaces the start position.
        /// </summary>
        private bool _useInitialHitLocation = false;
        private ExtId _ignoreCreatureId;

        private struct LegalCheckSphere
        {
            public float3 Center;
            public float Radius;
        }

        public LegalPlacement()
        {
            _tileAndMatQuery = BouncePhysicsLayers.GetQueryFilterByLayerNames(
                "Tile",
                "Board Mat",
                "Props"
            );

            _creatureQuery = BouncePhysicsLayers.GetQueryFilterByLayerNames(
                "Creature"
            );

            _hits = new NativeArray<HitInfo>(20, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            _hitBodies = new NativeArray<RigidBody>(20, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            _sphereColliders = new NativeList<LegalCheckSphere>(20, Allocator.Persistent);
        }

        /// <summary>
        /// Init initializes the LegalPlacement, and sets _lastLegal to startPosition
        /// </summary>
        /// <param name="startPosition"></param>
        /// <param name="ignoreCreatureId"></param>
        /// <param name="useInitialHitLocation"></param>
        public void Init(float3 startPosition, ExtId ignoreCreatureId = default, bool useInitialHitLocation = false)
        {
            // Resets the state of an earlier drag so one instance can be reused. ignoreCreatureId
            // keeps the dragged creature's own body from blocking its path.
            _lastLegal = startPosition;
            _previousPosition = startPosition;
            _isLegal = true;
            _ignoreCreatureId = ignoreCreatureId;
            _useInitialHitLocation = useInitialHitLocation;
        }

        /// <summary>
        /// Frees all three native buffers; the instance must not be used afterwards.
        /// </summary>
        public void Dispose()
        {
            _hits.Dispose();
            _hitBodies.Dispose();
            _sphereColliders.Dispose();
        }

        public void UpdateLegalCheck(float3 projectOrigin, float projectRadius, float creatureSearchRadius)
        {
            const float legalHeightOffset = 0.08f; // anything below this height on spherecast will count as a legal spot
            const float projectDownwardsOffset = 0.1f;
            const float projectingFromFastLookOffset = 0.3f;

            // The cast starts 0.1 above projectOrigin and sweeps a short cylinder, with half of
            // projectRadius as its radius, downward up to 100 units against tiles, mats and props.
            // If nothing is hit, the state does not change.
            float3 origin = projectOrigin + new float3(0f, projectDownwardsOffset, 0f);
            if (BouncePhysics.CylinderCast(origin, legalHeightOffset, projectRadius * 0.5f, -Vector3.up,
                out HitInfo cylinderSpotHit, 100f, _tileAndMatQuery))
            {
                // A hit above the origin makes this update leave all state untouched.
                if (cylinderSpotHit.point.y > origin.y)
                    return; //This can very rarely happen on BouncePhysics issue But usually the next update call should fix it 

                bool pickupLocationIsLegal = true;

                // The ground point keeps projectOrigin's x and z and takes only the height from
                // the hit.
                float3 cylinderHitPos = new float3(projectOrigin.x, cylinderSpotHit.point.y, projectOrigin.z);

                if (_useInitialHitLocation)
                {
                    _lastLegal = _previousPosition = cylinderHitPos;
                    _useInitialHitLocation = false;
                }

                DebugExtension.DebugWireSphere(cylinderHitPos, Color.blue, 0.2f, 2);

                //Get all creatures underneath the other position
                _sphereColliders.Clear();
                // Looks for creatures around the ground point within creatureSearchRadius.
                int hitCount = BouncePhysics.OverlapSphereNonAlloc(cylinderHitPos, creatureSearchRadius, _hits, _hitBodies, _creatureQuery);

                if (hitCount > 0)
                {
                    for (int h = 0; h < hitCount; h++)
                    {
                        // Creatures without a sphere collider are skipped entirely.
                        if (!_hitBodies[h].Collider.TryGetAsSphere(out Bounce.UnsafeViews.UnsafeView<SphereCollider> s))
                            continue;

                        BouncePhysicsBody hitPhysicsBody = _hits[h].GetPhysicsBody();

                        // Skips the body matching ignoreCreatureId, normally the creature being
                        // dragged.
                        if (_ignoreCreatureId != ExtId.Null && _hits[h].Entity == _ignoreCreatureId)
                            continue;

                        float3 hitbodyPosition = hitPhysicsBody.Position + new float3(0f, 0.1f, 0f);

                        // The sphere is recorded before the line-of-sight test, so blocking and
                        // non-blocking creatures both count toward the single-creature check.
                        _sphereColliders.Add(new LegalCheckSphere() { Center = hitbodyPosition, Radius = s.Value.Radius });

                        //If there is a creature hovering another offset the distance is further away than just another creature overlap sphere include. 
                        if (!BouncePhysics.Linecast(hitbodyPosition, projectOrigin, _tileAndMatQuery))
                        {
                            // A creature with no tile, mat or prop between it and the origin
                            // blocks the spot. Only on the first illegal update does _lastLegal
                            // roll back, to the previous update's ground point; later illegal
                            // updates keep it. Example: legal at A, then B overlaps a creature, so
                            // _lastLegal becomes A.
                            if (_isLegal)
                            {
                                _isLegal = false;
                                _lastLegal = _previousPosition; // instead of going back a frame -> go back to end of last tile
                            }

                            pickupLocationIsLegal = false;
                        }
                    }
                }

                //this extra check is for checking if the last latest legal point is still legal
                if (_sphereColliders.Length == 1 && !pickupLocationIsLegal)
                {
                    // With one blocker, this tries to sidestep it. Starting from the blocker's
                    // centre in x and z, the point is pushed toward the ground hit by the
                    // blocker's radius plus the search radius, using the fallback direction (1, 0)
                    // when the two points coincide. Example: blocker at (0, 0) with radius 0.5,
                    // hit at (0.2, 0) and search radius 0.4 gives (0.9, 0).
                    float2 fastLookDirection = new float2(_sphereColliders[0].Center.x, _sphereColliders[0].Center.z);
                    float2 dirFromLastlegalToFastlook = new float2(cylinderSpotHit.point.x, cylinderSpotHit.point.z);

                    //offset it a bit from the fastLookDirection
                    fastLookDirection += math.normalizesafe(dirFromLastlegalToFastlook - fastLookDirection, new float2(1, 0)) * (_sphereColliders[0].Radius + creatureSearchRadius);

                    // Keeps the last legal height and replaces only x and z with the sidestep
                    // point.
                    float3 projectingSphereOrigin = _lastLegal;
                    projectingSphereOrigin.x = fastLookDirection.x;
                    projectingSphereOrigin.z = fastLookDirection.y;

                    // A sphere raised above the candidate must be free of tiles, mats and props,
                    // otherwise no sidestep is tried.
                    if (!BouncePhysics.CheckSphere(projectingSphereOrigin + new float3(0f, creatureSearchRadius + projectingFromFastLookOffset, 0f), creatureSearchRadius * 0.99f, _tileAndMatQuery)) //go above the fastLookDirection
                    {
                        if (!BouncePhysics.CheckSphere(projectingSphereOrigin, creatureSearchRadius * 0.85f, _creatureQuery)) //make sure there is no creature at the fastLookDirection
                        {
                            //project to the ground
                            if (BouncePhysics.SphereCast(projectingSphereOrigin + new float3(0f, creatureSearchRadius + projectingFromFastLookOffset, 0f), creatureSearchRadius - 0.1f, -Vector3.up, out HitInfo projectedFastLookHit, 100000f, _tileAndMatQuery))
                            {
                                // Rejects surfaces steeper than the limit, where the normal's dot
                                // product with up must exceed 0.4.
                                if (Vector3.Dot(projectedFastLookHit.normal, Vector3.up) > 0.4f) // some arbitrary slope restriction
                                {
                                    // _lastLegal moves to the landed point only if no creature
                                    // occupies it.
                                    if (!BouncePhysics.CheckSphere(projectedFastLookHit.point, creatureSearchRadius * 0.85f, _creatureQuery)) //make sure there is no other creatures preventing it from moving to fastLookDirection
                                        _lastLegal = projectedFastLookHit.point;
                                }
                            }
                        }
                    }
                }

                // A clear spot resets the flag and becomes the new legal point directly,
                // overriding any sidestep result.
                if (pickupLocationIsLegal)
                {
                    _isLegal = true;
                    _lastLegal = cylinderHitPos;
                }

                // Stored on every successful cast so the next update can roll back to it.
                _previousPosition = cylinderHitPos;
            }
        }
        /// <summary>
        /// Before any successful cast, this returns the position given to Init.
        /// </summary>
        public float3 GetMostCurrentLegal()
        {
            return _lastLegal;
        }
    }
}

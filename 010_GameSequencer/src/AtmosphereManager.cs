/*
 * Applies a board's atmosphere (day cycle, post-processing, fog, exposure, time of day, sun
 * direction, music and ambient audio) from a DataModel.AtmosphereData record and keeps it in sync
 * between clients and the backend. SetAtmosphere is the central path. It decodes the record into
 * _transferRefData, then pushes each value to the applier, the post-process volumes and the audio
 * tracks while mirroring it into _referenceData, which LateUpdate broadcasts when dirty. Board
 * sync carries the static _currentBoardAtmosphere. Incoming SetAtmosphereOp messages and backend
 * state overwrite it, and the principal GM reports changes back to the backend. Editing a block
 * swaps in the block's data and restores the held atmosphere when editing ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using static BrSerialize;
using DataModel;
using TaleSpire;
using TaleSpire.Atmosphere;
using TaleSpire.Atmosphere.Database;
using UnityEngine;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using DayCycleDatabase = TaleSpire.Atmosphere.Database.DayCycleDatabase;

public class AtmosphereManager : SimpleSingletonBehaviour<AtmosphereManager>, IExternalSyncDataProvider, IExternalOpReceiver<AtmosphereManager.SetAtmosphereOp>
{
    /// <summary>
    /// Network op carrying a full atmosphere record. It is sent through _sender by SendAtmosphere
    /// and arrives in OnOp on the receiving side.
    /// </summary>
    public readonly struct SetAtmosphereOp
    {
        public readonly DataModel.AtmosphereData Data;

        public SetAtmosphereOp(DataModel.AtmosphereData data)
        {
            Data = data;
        }
    }

    private const float PROBE_UPDATE_DURATION = 5f;

    /// <summary>
    /// Lazily clones _assetReference with Instantiate on first access and caches the copy in
    /// _asset, so every later read returns that same copy.
    /// </summary>
    public AtmosphereAsset AtmosphereAsset
    {
        get
        {
            if (_asset == null)
            {
                _asset = Instantiate<AtmosphereAsset>(_assetReference);
            }

            return _asset;
        }
    }

    /// <summary>
    /// Sets a shared deadline rather than rendering now. MaybeUpdateReflectionProbe re-renders the
    /// probe every frame until Time.time passes it, so a call at time 10 keeps the probe refreshing
    /// until 15.
    /// </summary>
    public static void RequestProbeUpdates() => _updateProbeUntil = Time.time + PROBE_UPDATE_DURATION;

    public AtmosphereBlock CurrentEditBlock => _editBlock;


    private bool isEditing => _editBlock != null;

    /// <summary>
    /// Returns false when no instance exists instead of reading Instance.
    /// </summary>
    public static bool IsEditing => HasInstance && Instance.isEditing;

    public LoadedAudioClip CurrentMusic { get; private set; }
    public LoadedAudioClip CurrentAmbient { get; private set; }

    /// <summary>
    /// Each handler is removed before it is added, so running setup again leaves exactly one
    /// subscription per event.
    /// </summary>
    protected override void OnInstanceSetup()
    {
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;

        // Three non-looping music sources with a loop delay of 1: when a clip ends,
        // AudioTrack.Update waits one second and replays it.
        for (int i = 0; i < 3; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.loop = false;
            source.outputAudioMixerGroup = musicMixerGroup;
            _audioTracks.Add(new AudioTrack(source, 1f));
        }

        // Three looping ambient sources. A loop delay of -1 disables the timed replay, because
        // AudioSource.loop already repeats the clip.
        for (int i = 0; i < 3; i++)
        {
            AudioSource source = gameObject.AddComponent<AudioSource>();
            source.loop = true;
            source.outputAudioMixerGroup = musicMixerGroup;
            _ambianceTracks.Add(new AudioTrack(source, -1f));
        }

        // The databases must be filled before GetDefaultAtmosphereData runs, because it reads the
        // first day cycle entry.
        EffectDatabase.Populate();
        DayCycleDatabase.Populate();
        SetAtmosphere(GetDefaultAtmosphereData(), false);
        RequestProbeUpdates();
    }

    public void OnBoardSyncSerialize(Writer writer)
    {
        writer.Write(_currentBoardAtmosphere);
    }

    /// <summary>
    /// Replaces the static board atmosphere with the synced value, then applies it locally without
    /// sending anything back.
    /// </summary>
    public void OnBoardSyncDeserialize(DataModel.Board board, Reader reader)
    {
        reader.Read(out _currentBoardAtmosphere);
        RevertToCurrentBoardSessionAtmosphere();
    }

    /// <summary>
    /// Registers this object as both data provider and op receiver. The returned hub is kept in the
    /// static _sender, which SendAtmosphere needs, so nothing can be sent before this runs.
    /// </summary>
    private void OnBoardSetup(ExternalSyncManager mgr)
    {
        _sender = mgr.RegisterAsSyncDataProvider<AtmosphereManager, SetAtmosphereOp>(this,
            DataModel.ExternalOp.Create<AtmosphereManager, SetAtmosphereOp>(this));
    }

    /// <summary>
    /// A static handler working through Instance. With no board loaded the defaults are shown;
    /// otherwise the stored board atmosphere is reapplied.
    /// </summary>
    private static void OnCurrentBoardChanged()
    {
        if (BoardSessionManager.Board == null)
        {
            Instance.SetAtmosphere(GetDefaultAtmosphereData(), false);
        }
        else
        {
            RevertToCurrentBoardSessionAtmosphere();
        }
    }

    /// <summary>
    /// Each frame advances every track's fade state and hands it the current volume cap, so a
    /// change from SetMaxVolume takes effect on the next frame.
    /// </summary>
    private void Update()
    {
        MaybeUpdateReflectionProbe();
        
        for (int i = 0; i < _audioTracks.Count; i++)
        {
            _audioTracks[i].Update();
            _audioTracks[i].SetMaxVolume(_maxVolume);
        }
        
        for (int i = 0; i < _ambianceTracks.Count; i++)
        {
            _ambianceTracks[i].Update();
            _ambianceTracks[i].SetMaxVolume(_maxAmbientVolume);
        }

        // Post-process cross-fade. Whichever volume is not current loses weight at 1 per second,
        // while the current one gains at the same rate up to _effectWeight. With _effectWeight
        // 0.75, the new volume reaches full strength after 0.75 seconds.
        if (_pingPost != _currentPost && _pingPost.weight > 0)
        {
            _pingPost.weight -= Time.deltaTime;
        }
        if (_pongPost != _currentPost && _pongPost.weight > 0)
        {
            _pongPost.weight -= Time.deltaTime;
        }

        if (_currentPost != null)
        {
            _currentPost.weight = Mathf.Clamp(_currentPost.weight + Time.deltaTime, 0, _effectWeight);
        }
        
    }

    /// <summary>
    /// When _referenceData reports itself dirty, subscribers get a single OnAtmosphereDataChanged
    /// call for the frame, and then HandleDirtyFlag is called.
    /// </summary>
    private void LateUpdate()
    {
        if (_referenceData.IsDirty)
        {
            OnAtmosphereDataChanged?.Invoke(_referenceData);
            _referenceData.HandleDirtyFlag();
        }
    }

    /// <summary>
    /// Adopts the atmosphere as the board's and applies it locally without resending. If this
    /// client is the principal GM, it also reports the atmosphere to the backend.
    /// </summary>
    private void OnAtmosphereChanged(DataModel.AtmosphereData atmosphere)
    {
        _currentBoardAtmosphere = atmosphere;
        
        SetAtmosphere(atmosphere, false);
        if (BoardSessionManager.OurClientIsPrincipleGm)
        {
            // Captured by the retry callback below. Each retry request decrements it first and
            // allows the retry while it stays at or above zero: 3 gives 2, 1 and 0 (retry), then
            // -1 (stop), so at most three retries.
            var RetryLimit = 3;
            GarteTro.Api3.UpdateBoardAtmosphereState0(new GarteTro.Api3Atmosphere0
            {
                AmbientMusic = atmosphere.ambientMusic, 
                AmbientVolume = atmosphere.ambientVolume, 
                DayCycle = atmosphere.dayCycle, 
                Exposure = atmosphere.exposure, 
                FogMultiplier = atmosphere.fogMultiplier, 
                Music = atmosphere.music, 
                MusicVolume = atmosphere.musicVolume, 
                PostEffect = atmosphere.posteffect, 
                PostEffectAmount = atmosphere.postEffectAmount, 
                SunDirection = atmosphere.sunDirection, 
                TimeOfDay = atmosphere.timeOfDay,
                WaterState = new GarteTro.Api3WaterState0
                {
                    WaterKind = atmosphere.waterKind, 
                    WaterDepth = atmosphere.waterDepth, 
                    WaterFogFactor = atmosphere.waterFogFactor
                }
            }, resp =>
                {
                    // A nonzero result code is only logged. The atmosphere has already been
                    // applied locally and stays applied.
                    if (resp.ResCode != 0)
                    {
                        Debug.LogWarning($"~TODO: UpdateBoardAtmosphereState: ResCode={resp.ResCode}");
                    }
                }, e =>
                {
                    Debug.LogWarning($"~TODO: UpdateBoardAtmosphereState: {e}");
                }, we =>
                {
                    --RetryLimit;
                    if (RetryLimit >= 0)
                    {
                        return true;
                    }

                    return false;
                }, 15f
            );
        }
    }

    /// <summary>
    /// Does nothing without an instance. The stored value is kept and shown on the next reapply.
    /// </summary>
    public static void RevertToCurrentBoardSessionAtmosphere()
    {
        if (HasInstance)
        {
            Instance.SetAtmosphere(_currentBoardAtmosphere, false);
        }
    }

    /// <summary>
    /// The non-short-circuit &amp; evaluates both operands. Pushing to the backend needs an
    /// instance; in every other case the value is just stored and reapplied.
    /// </summary>
    public static void SetBoardAtmosphereFromBackendState(BoardInitState initState, bool pushToBackend = false)
    {
        if (HasInstance & pushToBackend)
        {
            Instance.OnAtmosphereChanged(initState.Atmosphere);
        }
        else
        {
            _currentBoardAtmosphere = initState.Atmosphere;
            RevertToCurrentBoardSessionAtmosphere();
        }
    }

    /// <summary>
    /// Saves the live atmosphere in _holdWhileEditing before showing the block's data, so
    /// EndEditAtmosphere can restore it.
    /// </summary>
    public void EditAtmosphere(AtmosphereBlock block)
    {
        _editBlock = block;
        _holdWhileEditing = _referenceData.GetAtmosphereData();
        SetAtmosphere(block.Data, false);
        OnEditStatusChanged?.Invoke(true);
    }

    public void GoToBlock() 
    {
        if (_editBlock != null)
        {
            CameraController.MoveToPosition(_editBlock.Position, true, false);
        }
    }
    
    /// <summary>
    /// Unless cancelled, writes the live edited data back into the block and passes the block to
    /// GmBlockManager. It then restores the held atmosphere. The hold is cleared afterwards, so a
    /// second call only raises the event.
    /// </summary>
    public void EndEditAtmosphere(bool cancel = false)
    {
        if (_editBlock != null)
        {
            if (GmBlockManager.HasInstance && !cancel)
            {
                _editBlock.Data = _referenceData.GetAtmosphereData();
                GmBlockManager.SetGmBlockState(_editBlock);
            }
            _editBlock = null;
        }

        if (_holdWhileEditing != default)
        {
            SetAtmosphere(_holdWhileEditing, false);
            _holdWhileEditing = default;
        }
        OnEditStatusChanged?.Invoke(false);
    }

    /// <summary>
    /// The applier and the reference data receive the same database entry, so what is shown and
    /// what gets saved or sent stay the same.
    /// </summary>
    public void SetDayCycle(int index)
    {
        _applier.SetNextDayCycleData(DayCycleDatabase.GetAtIndex(index));
        _referenceData.DayCycle = DayCycleDatabase.GetAtIndex(index);
        RequestProbeUpdates();
    }

    public void SetPostEffect(int index)
    {
        SetPostEffect(EffectDatabase.GetAtIndex(index));
        RequestProbeUpdates();
    }

    /// <summary>
    /// Ping-pong selection. The new profile goes onto whichever of the two volumes is not current,
    /// and Update fades the old one out. If _currentPost is neither volume, the ping volume is
    /// chosen.
    /// </summary>
    public void SetPostEffect(TaleSpire.Atmosphere.EffectData post)
    {
        if (_currentPost != _pingPost)
        {
            _currentPost = _pingPost;
            _currentPost.sharedProfile = post._colorGradingData;
        }
        else
        {
            _currentPost = _pongPost;
            _currentPost.sharedProfile = post._colorGradingData;
        }

        _referenceData.Posteffect = post;

        RequestProbeUpdates();
    }

    /// <summary>
    /// The probe deadline is extended even without an instance, because it is static.
    /// </summary>
    public static void SetTimeOfDay(float normalizedTime)
    {
        if (HasInstance)
        {
            Instance._applier.ApplyTime(normalizedTime);
            Instance._referenceData.TimeOfDay = normalizedTime;
        }

        RequestProbeUpdates();
    }

    /// <summary>
    /// The applier takes degrees while the reference data stores the normalized value; for example,
    /// 0.25 becomes 90.
    /// </summary>
    public static void SetSunDirection(float normalizedValue)
    {
        if (HasInstance)
        {
            Instance._applier.SetSunDir(normalizedValue * 360);
            Instance._referenceData.SunDirection = normalizedValue;
        }

        RequestProbeUpdates();
    }

    /// <summary>
    /// Only stores the cap. The clamp in Update moves the current volume's weight toward it
    /// gradually.
    /// </summary>
    public static void SetPostEffectWeight(float weight)
    {
        if (!HasInstance)
            return;
        
        Instance._effectWeight = weight;
        Instance._referenceData.PostEffectAmount = weight;
    }

    public static void SetFogMultiplier(float multiplier)
    {
        if (!HasInstance)
            return;
        
        Instance._applier.SetFogMultiplier(multiplier);
        Instance._fogMultiplier = multiplier;
        Instance._referenceData.FogMultiplier = multiplier;
    }

    public static void SetExposure(float value)
    {
        if (!HasInstance)
            return;
        Instance._applier.SetExposure(value);
        Instance._exposure = value;
        Instance._referenceData.Exposure = value;
    }

    /// <summary>
    /// Read by Update on the next frame for every music track.
    /// </summary>
    public static void SetMaxVolume(float maxVolume)
    {
        if (!HasInstance)
            return;
        
        Instance._maxVolume = maxVolume;
        Instance._referenceData.MusicVolume = maxVolume;
    }

    public static void SetMaxAmbientVolume(float maxVolume)
    {
        if (!HasInstance)
            return;
        
        Instance._maxAmbientVolume = maxVolume;
        Instance._referenceData.AmbientVolume = maxVolume;
    }

    /// <summary>
    /// Stored only in this field and read back by GetEffectVolume; it is not part of
    /// _referenceData.
    /// </summary>
    public static void SetMaxEffectVolume(float maxVolume)
    {
        if (!HasInstance)
            return;
        
        Instance._maxEffectVolume = maxVolume;
    }

    public static AtmosphereReferenceData GetCurrentReferenceData()
    {
        if (!HasInstance)
            return null;
        return Instance._referenceData;
    }

    public static void ForceUpdateOverNetwork()
    {
        if (HasInstance)
        {
            Instance.UpdateOverNetwork();
        }
    }

    /// <summary>
    /// Sends a snapshot of the live _referenceData, not the decoded transfer data.
    /// </summary>
    private void UpdateOverNetwork()
    {
        if (_transferRefData != null)
        {
            SendAtmosphere(GetCurrentReferenceData().GetAtmosphereData());
        }
    }

    /// <summary>
    /// Volume caps handed to the tracks each frame; the static setters also mirror them into
    /// _referenceData.
    /// </summary>
    [SerializeField] private float _maxVolume = 1f;
    [SerializeField] private float _maxAmbientVolume = 1f;
    [SerializeField] private float _maxEffectVolume = 1f;
    private float _exposure = 1f;

    private readonly List<AudioTrack> _audioTracks = new List<AudioTrack>();
    private readonly List<AudioTrack> _ambianceTracks = new List<AudioTrack>();

    /// <summary>
    /// _referenceData holds what the scene currently shows and is what gets broadcast, saved and
    /// sent. _transferRefData is scratch space that SetAtmosphere uses to decode an incoming
    /// record.
    /// </summary>
    private readonly AtmosphereReferenceData _referenceData = new AtmosphereReferenceData();
    private readonly AtmosphereReferenceData _transferRefData = new AtmosphereReferenceData();

    /// <summary>
    /// While the deadline has not passed, renders the probe and publishes its texture globally
    /// under _SkyTexture so shaders sample the updated sky.
    /// </summary>
    private void MaybeUpdateReflectionProbe()
    {
        if (Time.time < _updateProbeUntil)
        {
            _probe.RenderProbe();
            Shader.SetGlobalTexture(SkyTexture, _probe.texture);
        }
    }

    /// <summary>
    /// Static databases shared by all instances; OnInstanceSetup populates them.
    /// </summary>
    public static readonly TaleSpire.Atmosphere.Database.EffectDatabase EffectDatabase = new TaleSpire.Atmosphere.Database.EffectDatabase();
    public static readonly TaleSpire.Atmosphere.Database.DayCycleDatabase DayCycleDatabase = new TaleSpire.Atmosphere.Database.DayCycleDatabase();

    /// <summary>
    /// Without an instance, returns full volume.
    /// </summary>
    public static float GetEffectVolume()
    {
        if (!HasInstance)
            return 1;
        return Instance._maxEffectVolume;
    }

    /// <summary>
    /// Reads entry 0 of DayCycleDatabase, so the database must already be populated and non-empty.
    /// </summary>
    public static DataModel.AtmosphereData GetDefaultAtmosphereData()
    {
        _defaultAtmosphereData.dayCycle = DayCycleDatabase.GetList()[0].nGUID;
        _defaultAtmosphereData.timeOfDay = .68f;
        _defaultAtmosphereData.ambientVolume = .25f;
        _defaultAtmosphereData.musicVolume = .25f;
        _defaultAtmosphereData.postEffectAmount = .75f;
        _defaultAtmosphereData.fogMultiplier = .5f;
        _defaultAtmosphereData.exposure = 1f;
        return _defaultAtmosphereData;
    }

    public void ApplyDefaultAtmosphere()
    {
        SetAtmosphere(GetDefaultAtmosphereData(), true);
    }

    /// <summary>
    /// Order matters. Each value is decoded, applied through the matching setter, and mirrored into
    /// _referenceData, and only then is the result optionally sent.
    /// </summary>
    public void SetAtmosphere(DataModel.AtmosphereData data, bool networkUpdate)
    {
        _transferRefData.SetAtmosphereData(data, this);
        // A null day cycle leaves the current one in place.
        if (_transferRefData.DayCycle != null)
        {
            _applier.SetNextDayCycleData(_transferRefData.DayCycle);
            _referenceData.DayCycle = _transferRefData.DayCycle;
        }

        // With no post effect, the effect at index 0 is used.
        if (_transferRefData.Posteffect != null)
        {
            SetPostEffect(_transferRefData.Posteffect);
        }
        else
        {
            SetPostEffect(0);
        }

        SetPostEffectWeight(_transferRefData.PostEffectAmount);
        SetFogMultiplier(_transferRefData.FogMultiplier);
        SetExposure(_transferRefData.Exposure);
        // A default music id fades out every music track.
        if (_transferRefData.Music != default)
        {
            TryPlayMusic(_transferRefData.Music);
        }
        else
        {
            StopMusicTracks();
        }

        // Assigned after TryPlayMusic, so the reference records the id even when AssetDb does not
        // know it.
        _referenceData.Music = _transferRefData.Music;

        // Ambient ids also go through TryPlayMusic, which picks ambient or music playback from the
        // asset's kind.
        if (_transferRefData.AmbientMusic != default)
        {
            TryPlayMusic(_transferRefData.AmbientMusic);
        }
        else
        {
            StopAmbientMusicTracks();
        }

        _referenceData.AmbientMusic = _transferRefData.AmbientMusic;
        SetMaxVolume(_transferRefData.MusicVolume);
        SetMaxAmbientVolume(_transferRefData.AmbientVolume);
        // Time and sun are applied last; each requests probe updates.
        SetTimeOfDay(_transferRefData.TimeOfDay);
        SetSunDirection(_transferRefData.SunDirection);
        if (networkUpdate)
        {
            UpdateOverNetwork();
        }
    }

    public DataModel.AtmosphereData GetAtmosphere()
    {
        return _referenceData.GetAtmosphereData();
    }

    /// <summary>
    /// Rotates through the pool: with 3 tracks the index goes 0 to 1 to 2 to 0. The chosen track
    /// plays the new clip while the others fade out, which makes a cross-fade.
    /// </summary>
    private void PlayNextTrack(AudioClip clip)
    {
        _currentAudioTrack = (_currentAudioTrack + 1) % _audioTracks.Count;
        for (int i = 0; i < _audioTracks.Count; i++)
        {
            if (i != _currentAudioTrack)
            {
                _audioTracks[i].Stop(1f);
            }
            else
            {
                _audioTracks[i].Play(clip);
            }
        }
    }

    /// <summary>
    /// Clears the reference first, so the next broadcast or send reports no ambient audio.
    /// </summary>
    public void StopCurrentAmbientTracks()
    {
        Instance._referenceData.AmbientMusic = default;
        StopAmbientMusicTracks();
    }

    public void StopCurrentMusicTracks()
    {
        Instance._referenceData.Music = default;
        StopMusicTracks();
    }

    private void StopMusicTracks()
    {
        for (int i = 0; i < _audioTracks.Count; i++)
        {
            _audioTracks[i].Stop(1f);
        }
    }

    private void StopAmbientMusicTracks()
    {
        for (int i = 0; i < _ambianceTracks.Count; i++)
        {
            _ambianceTracks[i].Stop(1f);
        }
    }

    private void PlayNextAmbientTrack(AudioClip clip)
    {
        _currentAmbientAudioTrack = (_currentAmbientAudioTrack + 1) % _ambianceTracks.Count;
        for (int i = 0; i < _ambianceTracks.Count; i++)
        {
            if (i != _currentAmbientAudioTrack)
            {
                _ambianceTracks[i].Stop(1f);
            }
            else
            {
                _ambianceTracks[i].Play(clip);
            }
        }
    }

    /// <summary>
    /// Static cache keyed by music id, so each LoadedAudioClip, with its bundle and clip, is
    /// created once and reused.
    /// </summary>
    private static readonly DictionaryList<NGuid, LoadedAudioClip> _musicLookup =
        new DictionaryList<NGuid, LoadedAudioClip>();

    /// <summary>
    /// An id missing from AssetDb does nothing. A cached entry is asked to load again, which
    /// replays at once if its clip is loaded, or just replaces the callback if it is still loading.
    /// </summary>
    public void TryPlayMusic(NGuid id)
    {
        if (AssetDb.Music.TryGetValue(id, out var data))
        {
            ref var music = ref data.Value;

            if (_musicLookup.ContainsKey(id))
            {
                _musicLookup[id].Load(OnClipLoad);
            }
            else
            {
                var clip = new LoadedAudioClip(data);
                _musicLookup.Add(id, clip);
                clip.Load(OnClipLoad);
            }
            

            if (music.Kind == MusicData.MusicKind.Ambient)
            {
                Instance._referenceData.AmbientMusic = id;
            }
            else
            {
                Instance._referenceData.Music = id;
            }
        }
        
    }

    /// <summary>
    /// Routes the loaded clip by music kind and records it as the current music or ambient after
    /// switching tracks.
    /// </summary>
    private void OnClipLoad(LoadedAudioClip data, AudioClip clip)
    {
        if (data._data.Value.Kind == MusicData.MusicKind.Ambient)
        {
            PlayNextAmbientTrack(clip);
            CurrentAmbient = data;
        }
        else
        {
            PlayNextTrack(clip);
            CurrentMusic = data;
        }
    }
    
    /// <summary>
    /// Depends on _sender, which OnBoardSetup sets.
    /// </summary>
    private static void SendAtmosphere(DataModel.AtmosphereData atmosphere) =>
        _sender.Send(new SetAtmosphereOp(atmosphere));

    /// <summary>
    /// Ignores ops equal to the current board atmosphere, so an unchanged value is neither
    /// reapplied nor reported to the backend again.
    /// </summary>
    public void OnOp(SetAtmosphereOp msg, MessageInfo msgInfo)
    {
        var atmosphere = msg.Data;
        if (atmosphere != _currentBoardAtmosphere)
        {
            OnAtmosphereChanged(atmosphere);
        }
    }

    [SerializeField]
    [Header("SETUP")]
    private AtmosphereAsset _assetReference;

    /// <summary>
    /// The two volumes alternate for cross-fading; _currentPost points at the one fading in.
    /// </summary>
    [SerializeField]
    [Header("POST PROCESSING")]
    private PostProcessVolume _pingPost;
    [SerializeField]
    private PostProcessVolume _pongPost;
    [SerializeField]
    private PostProcessVolume _currentPost;
    [SerializeField]
    private AtmosphereApplier _applier;
    [SerializeField]
    private AudioMixerGroup musicMixerGroup;

    [SerializeField][Header("REFLECTION PROBE")]
    private ReflectionProbe _probe;

    public static event Action<AtmosphereReferenceData> OnAtmosphereDataChanged;

    public static event Action<bool> OnEditStatusChanged;

    private AtmosphereAsset _asset;

    private float _effectWeight;

    private float _fogMultiplier;

    private DataModel.AtmosphereData _holdWhileEditing;

    private AtmosphereBlock _editBlock;

    /// <summary>
    /// A static deadline shared through RequestProbeUpdates.
    /// </summary>
    private static float _updateProbeUntil;

    private float transitionTimer;
    private int _currentAudioTrack;
    private int _currentAmbientAudioTrack;
    private PostProcessVolume _defaultPostVolume;
    private PostProcessVolume _dayPostVolume;
    private PostProcessVolume _nightPostVolume;
    private List<PostProcessVolume> _postVolumes = new List<PostProcessVolume>();

    private static DataModel.AtmosphereData _defaultAtmosphereData;
    private static DataModel.AtmosphereData _currentBoardAtmosphere;
    private static readonly int SkyTexture = Shader.PropertyToID("_SkyTexture");

    private static ExternalOpHub<SetAtmosphereOp> _sender;

    /// <summary>
    /// Loads one music asset in two asynchronous steps: first the asset bundle from the data
    /// directory, then the AudioClip named by the asset id. The callback passed to Load fires when
    /// loading finishes, and at once on later calls.
    /// </summary>
    [Serializable]
    public class LoadedAudioClip
    {
        private AudioClip _clip;

        public readonly BlobView<MusicData> _data;

        private readonly NGuid _assetPackId;

        private AssetBundleCreateRequest _bundleLoadRequest;
        private AssetBundleRequest _assetLoadRequest;
        private AssetBundle _bundle;
        private Action<LoadedAudioClip, AudioClip> OnLoadedCallback;
        private enum Status
        {
            NotStarted,
            Loading,
            Finished
        }

        public NGuid GUID { get; private set; }

        public LoadedAudioClip(BlobView<MusicData> data)
        {
            _data = data;
            GUID = data.Value.Id;
        }

        private Status _status;
        /// <summary>
        /// Only the latest callback is kept. A Load call made during loading replaces it and does
        /// not start another request.
        /// </summary>
        public void Load(Action<LoadedAudioClip, AudioClip> ClipLoaded)
        {
            OnLoadedCallback = ClipLoaded;
            
            if (_clip != null)
            {
                OnLoadedCallback?.Invoke(this, _clip);
                Debug.Log("Loading Clip");
            }
            else if (_status == Status.NotStarted && _bundleLoadRequest == null)
            {
                ref AssetLoaderData.Packed packed = ref _data.Value.BaseAsset.Value;
                string fullPath = Path.Combine(AssetDb.GetTaleWeaverDataDir(), packed.GenBundleKey());
                _bundleLoadRequest = AssetBundle.LoadFromFileAsync(fullPath);
                _bundleLoadRequest.completed += CompletedLoadedAssetBundle;
                _status = Status.Loading;
            }
        }

        /// <summary>
        /// If the bundle fails to load, a warning is logged and the callback is never invoked.
        /// </summary>
        private void CompletedLoadedAssetBundle(AsyncOperation obj)
        {
            _bundle = _bundleLoadRequest.assetBundle;
            if (_bundle != null)
            {
                _assetLoadRequest = _bundle.LoadAssetAsync<AudioClip>(_data.Value.BaseAsset.Value.AssetId.ToString());
                _assetLoadRequest.completed += CompletedLoadedAudioClip;
            }
            else
            {
                Debug.LogWarning("Failed to load");
            }
        }

        /// <summary>
        /// The asset is cast with as, so the callback receives null if the asset is not an
        /// AudioClip.
        /// </summary>
        private void CompletedLoadedAudioClip(AsyncOperation obj)
        {
            _clip = _assetLoadRequest.asset as AudioClip;
            _status = Status.Finished;
            OnLoadedCallback?.Invoke(this, _clip);
        }
    }

    /// <summary>
    /// Wraps one AudioSource in a fade state machine. Playing fades in at 1 per second, Stopping
    /// fades out at the same rate and then clears the clip, and Idle optionally counts down to a
    /// replay.
    /// </summary>
    private class AudioTrack
    {
        private AudioSource _track;

        private AudioClip _music;

        private state _state;

        private float _volumeMultiplier;

        private float _maxVolume = 1;

        private float _loopDelay = -1;

        private float _loopTimer = -1;

        public AudioTrack(AudioSource audioSource, float loopDelay = -1)
        {
            _track = audioSource;
            _track.volume = 0;
            _loopDelay = loopDelay;
        }

        public void SetMaxVolume(float maxVolume)
        {
            _maxVolume = maxVolume;
        }

        /// <summary>
        /// Volume comes from the multiplier before the state step. Mathf.Lerp clamps the multiplier
        /// to 0..1, so a cap of 0.25 with multiplier 0.5 gives 0.125.
        /// </summary>
        public void Update()
        {
            _track.volume = Mathf.Lerp(0, _maxVolume, _volumeMultiplier);
            switch (_state)
            {
                case state.Idle:
                    {
                        // When the countdown reaches zero, the same clip plays again and the timer
                        // is disarmed.
                        if (_loopTimer > 0)
                        {
                            _loopTimer -= Time.deltaTime;

                            if (_loopTimer <= 0)
                            {
                                this.Play(_music);
                                _loopTimer = -1;
                            }
                        }
                        break;
                    }
                case state.Playing:
                    {
                        if (_volumeMultiplier < 1)
                        {
                            _volumeMultiplier += Time.deltaTime;
                        }
                        // A non-looping clip that has finished returns to Idle and arms the replay
                        // timer when a positive loop delay is set. Looping sources keep isPlaying
                        // true.
                        if (!_track.isPlaying)
                        {
                            _state = state.Idle;
                            if (_loopDelay > 0)
                            {
                                _loopTimer = _loopDelay;
                            }
                        }
                        break;
                    }
                case state.Stopping:
                    {
                        // Fades until the computed volume reaches 0. With a cap of 0, the track
                        // stops on the next frame.
                        if (_track.volume > 0)
                        {
                            _volumeMultiplier -= Time.deltaTime;
                        }
                        else
                        {
                            _state = state.Idle;
                            _track.Stop();
                            _track.clip = null;
                            _music = null;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Only a playing track starts fading; idle and already stopping tracks are left unchanged.
        /// </summary>
        public void Stop(float fadetime)
        {
            if (_state == state.Playing)
            {
                _state = state.Stopping;
            }
        }

        /// <summary>
        /// Does not reset the multiplier, so a track restarted mid-fade continues from its current
        /// level.
        /// </summary>
        public void Play(AudioClip clip)
        {
            _track.clip = clip;
            _music = clip;
            _track.Play();
            _state = state.Playing;
        }

        enum state
        {
            Idle,
            Playing,
            Stopping
        }
    }
}

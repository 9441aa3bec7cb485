/*
 * Plays AudioEvent assets through a fixed pool of 40 playback robots and a spawn factory of pooled
 * audio source items. Play pops a free robot, which records the start state. Each Update, or
 * CallUpdate, advances every active robot, and a robot hires a source for each sub-event once its
 * start time has passed. When the event's length elapses, the robot returns its sources to the
 * factory and pushes itself back onto the free stack. Static volume properties outlive instances
 * and are written to the mixer as decibels when an instance exists, and again at Start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Audio;
using System.Collections.Generic;
using System;

[SingletonResource("_AudioManager")]
[ExecuteInEditMode]
public class AudioManager: SingletonBehaviour<AudioManager> {

    /// <summary>
    /// One playback of an AudioEvent; the instance is reused after it returns itself to
    /// _availableRobots, and _firedEvents keeps each sub-event from firing twice in one play.
    /// </summary>
    class AudioEventPlayingRobot
    {
        bool _isActive;

        float _volume = 1f;

        float _currentTime;
        float _2Dto3D = 1f;

        AudioManager                    _audioManager;
        AudioEvent                        _currentEvent;
        Stack<AudioSourceFactoryItem>    _audioSources            = new Stack<AudioSourceFactoryItem>(10);
        Dictionary<AudioEvent.Event, AudioSourceFactoryItem>    _firedEvents = new Dictionary<AudioEvent.Event, AudioSourceFactoryItem>(10);
        Vector3                            _position;
        float                            _pitchOffset;

        float _timeWhenStarted;

        public bool IsActive => _isActive;

        /// <summary>
        /// Only resets timing and parameters; no sound starts until Update finds a sub-event whose
        /// startTime is below the elapsed time.
        /// </summary>
        public void Play(AudioEvent audioEvent,AudioManager audioManager, Vector3 position, float volumeScale = 1f, float pitchOffset = 0f,float sound2Dto3D = 1)
        {
            _volume = volumeScale;
            _pitchOffset = pitchOffset;
            _audioManager = audioManager;
            _currentEvent = audioEvent;
            _isActive = true;
            _currentTime = 0f;
            _position = position;

            _timeWhenStarted = Time.realtimeSinceStartup;
            _2Dto3D                = sound2Dto3D;
        }

        public void Update()
        {
            // In play mode, time accumulates per frame regardless of timeScale; outside play mode
            // it is recomputed from the real-time clock since Play.
            if (Application.isPlaying)
                _currentTime += Time.unscaledDeltaTime;

            else
                _currentTime = GetTime();

            for (int i = 0; i < _currentEvent._events.Count; i++) {
                // The comparison is strict, so a sub-event at startTime 0 fires on the first
                // Update where the elapsed time is above 0.
                if (!_firedEvents.ContainsKey(_currentEvent._events[i]) && _currentEvent._events[i].startTime < _currentTime) {
                    AudioEvent.Event currentAudioEvent = _currentEvent._events[i];
                    AudioSourceFactoryItem hireItem = _audioManager._factory.HireItem (false);
                    _firedEvents.Add(currentAudioEvent,hireItem);
                        
                    // Integer Random.Range excludes its upper bound, so the index runs from 0 to
                    // Count-1, and clips must not be empty.
                    hireItem.AudioSource.clip = currentAudioEvent.clips [UnityEngine.Random.Range (0, currentAudioEvent.clips.Count)];

                    if (hireItem.AudioSource.clip == null)
                        Debug.LogError ("One or more Clips insdie of [" + currentAudioEvent.name + "] is NULL");
                    hireItem.AudioSource.volume = Mathf.Max (0,currentAudioEvent.volume * _volume);
                    // Float Random.Range is inclusive, so with pitchChangeAmount 0.05 and no
                    // offset the pitch falls between 0.95 and 1.05.
                    hireItem.AudioSource.pitch = 1 + UnityEngine.Random.Range (-currentAudioEvent.pitchChangeAmount, currentAudioEvent.pitchChangeAmount) + _pitchOffset;
                    hireItem.transform.position = _position;
                    hireItem.gameObject.SetActive (true);
                    hireItem.AudioSource.Play ();

                    // Copies the event's audio2Dto3D value, where 0 is fully 2D and 1 is fully 3D.
                    hireItem.AudioSource.spatialBlend = _2Dto3D;

                    _audioSources.Push(hireItem);
                }
            }

            // Once the elapsed time passes length, every hired source is returned, even if its
            // clip is still playing.
            if (_currentTime > _currentEvent.length) {
                ReturnAndCleanRobot ();
            }
        }

        float GetTime() => Time.realtimeSinceStartup - _timeWhenStarted;

        void ReturnAndCleanRobot()
        {
            _isActive = false;

            while(_audioSources.Count > 0)
                _audioSources.Pop().ForceReturnToFactory();

            _firedEvents.Clear();

            // Pushing itself back makes the robot available to HireRobot again.
            _audioManager._availableRobots.Push(this);
        }
    }

    /// <summary>
    /// Stored statically so the value survives without an instance; Start reapplies it to the
    /// mixer.
    /// </summary>
    public static float MasterVolume
    {
        get { return _masterVolume; }
        set {
            _masterVolume = value;

            if (SingletonBehaviour<AudioManager>.HasInstance)
                SingletonBehaviour<AudioManager>.Instance.SetMasterVolumeInMixer(_masterVolume);
        }
    }

    public static float MusicVolume
    {
        get { return _musicVolume; }
        set {
            _musicVolume = value;

            if (SingletonBehaviour<AudioManager>.HasInstance)
                SingletonBehaviour<AudioManager>.Instance.SetVolumeInMixer(_musicVolume, "MusicVolume");
        }
    }

    public static float SfxVolume
    {
        get { return _sfxVolume; }
        set {
            _sfxVolume = value;

            if (SingletonBehaviour<AudioManager>.HasInstance)
                SingletonBehaviour<AudioManager>.Instance.SetVolumeInMixer(_sfxVolume, "SfxVolume");
        }
    }

    /// <summary>
    /// Caps the number of events that can play at once; further Play calls are dropped.
    /// </summary>
    const int PLAYING_ROBOTS_AMOUNT        = 40;

    [SerializeField]
    int _audioSourceStartAmount                = 20;

    [SerializeField]
    AudioSourceFactoryItem                    _audioSourceFactoryItemPrefab;

    [SerializeField]
    AudioMixer mixer;

    SpawnFactory<AudioSourceFactoryItem>    _factory;

    Stack<AudioEventPlayingRobot>            _availableRobots    = new Stack<AudioEventPlayingRobot>        (PLAYING_ROBOTS_AMOUNT);
    /// <summary>
    /// Built lazily by the Robots property.
    /// </summary>
    List<AudioEventPlayingRobot>            _audioPlayingRobots;

    static float _masterVolume = 0.5f;
    static float _musicVolume  = 1;
    static float _sfxVolume    = 1;

    /// <summary>
    /// Silently does nothing when there is no instance or every robot is busy; position defaults to
    /// the origin.
    /// </summary>
    public static void Play(AudioEvent audioEvent, Vector3 position = default, float volumeScale = 1f, float pitchOffset = 0f)
    {
        if (!HasInstance)
            return;

        AudioEventPlayingRobot robot = Instance.HireRobot();

        if(robot == null)
            return;

        robot.Play(audioEvent,SingletonBehaviour<AudioManager>.Instance,position, volumeScale, pitchOffset, audioEvent.audio2Dto3D);
    }

    public static void CallUpdate()
    {
        if (SingletonBehaviour<AudioManager>.HasInstance)
            SingletonBehaviour<AudioManager>.Instance.Update();
    }

    public int RobotAmount => Robots.Count;

    public int AvailableRobotsAmount => _availableRobots.Count;

    /// <summary>
    /// On first access, clears the free stack and fills it with exactly the new robots; every later
    /// access returns the same list.
    /// </summary>
    List<AudioEventPlayingRobot> Robots
    {
        get
        {
            if (_audioPlayingRobots == null)
            {
                _availableRobots.Clear();

                _audioPlayingRobots = new List<AudioEventPlayingRobot>(PLAYING_ROBOTS_AMOUNT);

                for (int i = 0; i < PLAYING_ROBOTS_AMOUNT; i++)
                {
                    AudioEventPlayingRobot robot = new AudioEventPlayingRobot();
                    _audioPlayingRobots.Add(robot);
                    _availableRobots.Push(robot);
                }
            }

            return _audioPlayingRobots;
        }
    }

    AudioEventPlayingRobot HireRobot()
    {
        // Touches Robots first so the pool is built before _availableRobots is read; null is
        // returned when no robot is free.
        if (Robots.Count > 0 && _availableRobots.Count > 0)
            return _availableRobots.Pop();

        return null;
    }

    void Start()
    {
        SetMasterVolumeInMixer(_masterVolume);
        SetVolumeInMixer(_musicVolume, "MusicVolume");
        SetVolumeInMixer(_sfxVolume, "SfxVolume");
    }

    void SetMasterVolumeInMixer(float value)
    {
        SetVolumeInMixer(value,"MasterVolume");
    }

    /// <summary>
    /// Converts linear volume to decibels: 1 gives 0 dB, 0.5 gives about -6 dB, and the 0.0001
    /// floor gives -80 dB, which avoids Log10(0).
    /// </summary>
    void SetVolumeInMixer(float value,string mixerProperty)
    {
        value = Mathf.Clamp(value, 0.0001f, 1f);

        mixer.SetFloat (mixerProperty, Mathf.Log10(value) * 20);
    }

    /// <summary>
    /// Public so that the static CallUpdate can also drive the robots.
    /// </summary>
    public void Update()
    {
        RunEventRobots();
    }

    void RunEventRobots()
    {
        for (int i = 0; i < Robots.Count; i++) {
            if (Robots [i].IsActive)
                Robots [i].Update();
        }
    }

    /// <summary>
    /// Singleton setup hook; builds the source pool.
    /// </summary>
    protected override void OnInstanceSetup() {
        SetupFactory ();
    }

    /// <summary>
    /// Adopts AudioSourceFactoryItem children already under this object, including inactive ones,
    /// and returns them to the factory. The factory is given only the shortfall: 20 wanted with 5
    /// children passes 15, and never less than 0. The factory is created only once across repeated
    /// setups.
    /// </summary>
    void SetupFactory()
    {
        AudioSourceFactoryItem[] items = GetComponentsInChildren<AudioSourceFactoryItem>(true);

        if(_factory == null)
            _factory = new SpawnFactory<AudioSourceFactoryItem>(_audioSourceFactoryItemPrefab, transform, Mathf.Max(_audioSourceStartAmount - items.Length,0));

        for (int i = 0; i < items.Length; i++) {
            items [i].SetSpawnFactory (_factory);

            items [i].ForceReturnToFactory ();
        }
    }

    void ReturnRobot(AudioEventPlayingRobot robot)
    {
        _availableRobots.Push(robot);
    }
}

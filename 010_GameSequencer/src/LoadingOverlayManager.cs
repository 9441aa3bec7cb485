/*
 * Drives a loading overlay and a music player that persist across scene loads, each as a small
 * state machine ticked every frame in Update. RunLoadingScreen stores a callback, rewinds the
 * timeline and shows the canvas. Once the timeline passes 1.5 s it pauses, runs the callback once
 * and waits for EndLoadingScreen to set the loaded flag. It then plays the timeline to its end and
 * returns to Idle, which hides the canvas. Music fades in on PlayPersistantAudio and out on
 * StopPersistantAudio, both scaled by a max volume that is reapplied whenever the master volume
 * changes; every static entry point does nothing without an instance.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

public class LoadingOverlayManager : SingletonBehaviour<LoadingOverlayManager> {
	[SerializeField, Header("Overlay")] private Canvas _canvas;
	[SerializeField] private PlayableDirector _director;
	[SerializeField] private bool _hasLoaded;
	/// <summary>
	/// Set by RunLoadingScreen, invoked on entering Loading and then cleared, so one request runs
	/// its callback at most once.
	/// </summary>
	private System.Action OnLoadingStateCallback;

	[SerializeField, Header("Music Player")] private AudioSource _musicAudio;

	[SerializeField, Header("Sync Loader")] private LoadingSyncIcon _syncIcon;

	private float _fadeOutTime = 1f;
	private float _fadeInTime = 1f;
	private float _lastMasterVolume;

	/// <summary>
	/// The callback does not run here but after the timeline reaches 1.5 s, and the overlay stays
	/// paused until EndLoadingScreen is called.
	/// </summary>
	public static void RunLoadingScreen(System.Action onLoadStateCallback, bool fadeOutMusic = false, float fadeOutTime = 2f) {
		if(HasInstance) {
			Instance.OnLoadingStateCallback = onLoadStateCallback;
			Instance.EnableLoadingScreen();
			if(fadeOutMusic) {
				StopPersistantAudio(fadeOutTime);
			}
		}
	}

	/// <summary>
	/// If this comes before the Loading state is reached, the flag is already true when Loading
	/// begins, so the overlay passes straight to Ending right after the callback runs.
	/// </summary>
	public static void EndLoadingScreen(bool fadeOutMusic = false, float fadeOutTime = 2f) {
		if(HasInstance) {
			Instance.HasFinishedLoading();
			if(fadeOutMusic) {
				StopPersistantAudio(fadeOutTime);
			}
		}
	}

	public static void PlayPersistantAudio(AudioClip clip, float fadeInTime = 0.5f) {
		if(!HasInstance)
			return;
		Instance._musicAudio.clip = clip;
		Instance._fadeInTime = fadeInTime;
		// Entering START zeroes the volume and restarts the clip from the beginning, even if music
		// is already playing.
		Instance._musicMachine.SwitchState(MusicStates.START);
	}

	public static void StopPersistantAudio(float fadeOutTime = 2f) {
		if(!HasInstance)
			return;
		Instance._fadeOutTime = fadeOutTime;
		Instance._musicMachine.SwitchState(MusicStates.ENDING);
	}

	public static void ShowSyncIcon(string text = "syncing...") {
		if(HasInstance)
			Instance._syncIcon.ShowLoadingSync(text);
	}

	public static void HideSyncIcon() {
		if(HasInstance)
			Instance._syncIcon.HideLoadingSync();
	}

	public static void SetVolume(float v) {
		if(HasInstance)
			Instance.ApplyVolume(v);
	}

	/// <summary>
	/// Rewinding to 0 makes the 1.5 s threshold in StartedState count from the start of the
	/// timeline, and clears any earlier loaded flag.
	/// </summary>
	private void EnableLoadingScreen() {
		_hasLoaded = false;
		_director.time = 0;
		_stateMachine.SwitchState(States.STARTED);
	}

	private void HasFinishedLoading() {
		_hasLoaded = true;
	}

	private float _maxVolumeValue = 1f;
	/// <summary>
	/// Sets the volume directly, and the next fade step overwrites it with the fade value times
	/// this maximum.
	/// </summary>
	public void ApplyVolume(float value) {
		_maxVolumeValue = value;
		_musicAudio.volume = _maxVolumeValue;
	}

	private enum States {
		IDLE,
		STARTED,
		LOADING,
		ENDING,
	}

	private SimpleStateMachine<StateBase, States> _stateMachine = new();

	private abstract class StateBase : SimpleState<LoadingOverlayManager> {
		protected StateBase(string name, LoadingOverlayManager owner) : base(name, owner) { }
	}
	private class IdleState : StateBase {
		public IdleState(LoadingOverlayManager owner) : base("Idle", owner) { }

		public override void Begin() {
			_owner._canvas.enabled = false;
			_owner._director.Stop();
			_owner._hasLoaded = false;
			base.Begin();
		}
	}

	private class StartedState : StateBase {
		public StartedState(LoadingOverlayManager owner) : base("Started", owner) { }

		public override void Begin() {
			_owner._canvas.enabled = true;
			_owner._director.Play();
		}

		public override void Update() {
			// 1.5 s of timeline time is the point where the overlay counts as fully shown and the
			// director is paused.
			if(_owner._director.time > 1.5f) {
				_owner._stateMachine.SwitchState(States.LOADING);
			}
		}
	}

	private class LoadingState : StateBase {
		public LoadingState(LoadingOverlayManager owner) : base("Loading", owner) { }

		public override void Begin() {
			_owner._director.Pause();
			// The director is paused before the callback, so the overlay stays frozen on screen
			// while the load work starts.
			_owner.OnLoadingStateCallback?.Invoke();
			_owner.OnLoadingStateCallback = null;
		}

		public override void Update() {
			if(_owner._hasLoaded) {
				_owner._director.Resume();
				_owner._stateMachine.SwitchState(States.ENDING);
			}
		}
	}

	private class EndingState : StateBase {
		public EndingState(LoadingOverlayManager owner) : base("Ending", owner) { }

		/// <summary>
		/// Going back to Idle hides the canvas, stops the director and resets the loaded flag.
		/// </summary>
		public override void Update() {
			if(_owner._director.time >= _owner._director.duration)
				_owner._stateMachine.SwitchState(States.IDLE);
		}
	}

	/// <summary>
	/// All states are registered before GetState().Begin(), so the starting state's Begin has a
	/// state to run on; the music machine is set up the same way.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		DontDestroyOnLoad(gameObject);
		_stateMachine.AddState(States.IDLE, new IdleState(this));
		_stateMachine.AddState(States.STARTED, new StartedState(this));
		_stateMachine.AddState(States.LOADING, new LoadingState(this));
		_stateMachine.AddState(States.ENDING, new EndingState(this));
		_stateMachine.GetState().Begin();

		_musicMachine.AddState(MusicStates.IDLE, new MusicIdleState(this));
		_musicMachine.AddState(MusicStates.START, new MusicStartState(this));
		_musicMachine.AddState(MusicStates.PLAYING, new MusicPlayingState(this));
		_musicMachine.AddState(MusicStates.ENDING, new MusicEndingState(this));
		_musicMachine.GetState().Begin();
	}

	private void Update() {
		_stateMachine.Update();
		_musicMachine.Update();
		// The master volume is polled rather than subscribed to. _lastMasterVolume starts at 0, so
		// the first frame with a nonzero master volume reapplies the maximum.
		if(_lastMasterVolume != AudioManager.MasterVolume) {
			ApplyVolume(_maxVolumeValue);
			_lastMasterVolume = AudioManager.MasterVolume;
		}
	}

	private enum MusicStates {
		IDLE,
		START,
		PLAYING,
		ENDING,
	}

	private SimpleStateMachine<StateBase, MusicStates> _musicMachine = new();

	private class MusicIdleState : StateBase {
		public MusicIdleState(LoadingOverlayManager owner) : base("MusicIdleState", owner) { }
	}
	private class MusicStartState : StateBase {
		private float _volumeValue;
		public MusicStartState(LoadingOverlayManager owner) : base("MusicStartState", owner) { }

		public override void Begin() {
			_owner._musicAudio.volume = 0f;
			_volumeValue = 0f;
			_owner._musicAudio.Play();
		}

		public override void Update() {
			base.Update();
			// Uses unscaled time so the fade runs while the game is paused. With fadeInTime 0.5 at
			// 60 fps each frame adds about 0.033, so it takes about 30 frames; a fadeInTime of 0
			// jumps straight to 1.
			_volumeValue = Mathf.Clamp01(_owner._fadeInTime == 0f ? 1f : _volumeValue + Time.unscaledDeltaTime / _owner._fadeInTime);
			_owner._musicAudio.volume = _volumeValue * _owner._maxVolumeValue;
			// The exact comparison works because Clamp01 pins the value to 1 once it overshoots.
			if(_volumeValue == 1f) {
				_owner._musicMachine.SwitchState(MusicStates.PLAYING);
			}
		}
	}
	private class MusicPlayingState : StateBase {
		public MusicPlayingState(LoadingOverlayManager owner) : base("MusicPlayingState", owner) { }
	}
	private class MusicEndingState : StateBase {
		private float _volumeValue;
		public MusicEndingState(LoadingOverlayManager owner) : base("MusicEndingState", owner) { }

		public override void Begin() {
			_volumeValue = _owner._musicAudio.volume;
		}

		public override void Update() {
			base.Update();
			// Falls at a fixed 0.25 per scaled second, so a fade from 1 takes 4 s and stops while
			// time scale is 0.
			_volumeValue = Mathf.Clamp01(_volumeValue - Time.deltaTime / 4f);
			_owner._musicAudio.volume = _volumeValue * _owner._maxVolumeValue;
			if(_volumeValue == 0f) {
				// Clamp01 pins the value to exactly 0, so the clip is stopped and the machine goes
				// idle.
				_owner._musicAudio.Stop();
				_owner._musicMachine.SwitchState(MusicStates.IDLE);
			}
		}
	}
}

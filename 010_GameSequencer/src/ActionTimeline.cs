using System;
using Bounce.Unmanaged;
using TaleSpire;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class ActionTimeline : MonoBehaviour
{
    public enum ActionType
    {
        ONESHOT,
        PERSISTANT
    }

    [SerializeField] private bool reapplyAfterOtherEmotesPlay = false;
    [SerializeField] private ActionType actionTimelineType = ActionType.ONESHOT;

    private Creature _creature;

    public string DisplayName;
    public string IconName;
    public string guidString;

    public bool IsPersistant => actionTimelineType == ActionType.PERSISTANT;
    public bool ShouldReapplyOnOtherEmoteFinish => reapplyAfterOtherEmotesPlay && IsPersistant;
    public Creature Creature
    {
        get
        {
            if (_creature == null)
            {
                // Lazily binds to the Creature on the parent; throws if the object has no parent.
                Setup(transform.parent.GetComponent<Creature>());
            }

            return _creature;
        }
    }

    public NGuid ActionTimelineId
    {
        get
        {
            // May create a new guid string; the parsed id is cached only when it is still default.
            CheckToGenerateGuid();

            if (_actionTimelineId == default(NGuid) && !string.IsNullOrEmpty(guidString))
            {
                _actionTimelineId = new NGuid(guidString);
            }

            return _actionTimelineId;
        }
    }

    private NGuid _actionTimelineId;

    private bool isPlaying = false;

    public TimelineStateMixer StateMixer;
    public CreatureEmoteHandler EmoteHandler;

    public event Action<ActionTimeline> OnActionEnd;

    public PlayableDirector Director
    {
        get
        {
            if (_director == null)
            {
                _director = GetComponent<PlayableDirector>();
            }
            return _director;
        }
    }

    private PlayableDirector _director;

    public void Setup(Creature creature)
    {
        _creature = creature;

        TimelineAsset asset = Director.playableAsset as TimelineAsset;
        TrackAsset characterAnimatorTrack = null;

        foreach (TrackAsset trackAsset in asset.GetOutputTracks())
        {
            // If several tracks share the name, the last one found is bound.
            if (trackAsset.name == "CharacterAnimator")
            {
                characterAnimatorTrack = trackAsset;
            }
        }

        if (characterAnimatorTrack != null)
        {
            Director.SetGenericBinding(characterAnimatorTrack, creature.Animator);
        }

        // Includes inactive children so disabled controls also get the timeline reference.
        ISetupActionTimeline[] toSetup = GetComponentsInChildren<ISetupActionTimeline>(true);
        Debug.Log("Found " + toSetup.Length + " Components");

        for (int i = 0; i < toSetup.Length; i++)
        {
            toSetup[i].Setup(this);
        }

        // Removing the handlers before adding them stops repeat Setup calls from subscribing
        // twice.
        _director.stopped -= DirectorOnStopped;
        _director.paused -= DirectorOnPaused;
        _director.played -= DirectorOnPlayed;

        _director.stopped += DirectorOnStopped;
        _director.paused += DirectorOnPaused;
        _director.played += DirectorOnPlayed;
    }

    private void DirectorOnPlayed(PlayableDirector obj)
    {
        isPlaying = true;
    }

    private void DirectorOnPaused(PlayableDirector obj)
    {
        isPlaying = false;
    }

    private void DirectorOnStopped(PlayableDirector obj)
    {
        isPlaying = false;
        OnActionEnd?.Invoke(this);
    }

    public int JumpToStateIndex = -1;

    public void Pause()
    {
        // Pause, Play and JumpToState use the cached director, so they need Setup or Director to
        // have run first.
        _director.Pause();
    }

    public void Play()
    {
        _director.Play();
    }

    public void OnDisable()
    {
        // Drops every OnActionEnd subscriber when disabled; listeners have to subscribe again
        // after re-enabling.
        OnActionEnd = null;
    }

    public void JumpToState(int state)
    {
        _director.Play();
        if (StateMixer == null) return;
        JumpToStateIndex = state;
        // JumpToStateIndex is set first because the mixer reads it when switching state.
        StateMixer.SetStateUsingCurrent();
    }

    private void OnValidate()
    {
        CheckToGenerateGuid();
    }

    private void CheckToGenerateGuid()
    {
        if (string.IsNullOrEmpty(guidString))
        {
            guidString = Guid.NewGuid().ToString();
        }
    }
}

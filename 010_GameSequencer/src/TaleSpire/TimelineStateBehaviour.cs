using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace TaleSpire
{
    [Serializable]
    public class TimelineStateClip : PlayableAsset, ITimelineClipAsset
    {
        public TimelineStateBehaviour.StateBehaviour behaviour;
        public TimelineStateBehaviour.ExitBehaviour exitBehaviour;

        public ClipCaps clipCaps => ClipCaps.None;

        [HideInInspector]
        public TimelineStateBehaviour template;
        
        [HideInInspector]
        public double startTime;
        [HideInInspector]
        public double endTime;

        public string stateName = "";
        
        /// <summary>
        /// Copies the clip's settings onto the behaviour made from the template, so each clip
        /// instance carries its own state, exit mode and time range.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            var playable = ScriptPlayable<TimelineStateBehaviour>.Create(graph, template);
            var clone = playable.GetBehaviour();
            clone.behaviour = behaviour;
            clone.exitBehaviour = exitBehaviour;
            // The clip field stateName feeds the behaviour field statName.
            clone.statName = stateName;
            clone.startTime = startTime;
            clone.endTime = endTime;
            return playable;
        }
    }
    
    [Serializable]
    public class TimelineStateBehaviour : PlayableBehaviour
    {
        
        public enum StateBehaviour
        {
            NONE,
            PAUSE,
            HOLD,
            LOOP
        }
        
        /// <summary>
        /// Played through - (don't change the state, move on to the timeline clips played-through in the state)
        /// Skip-to-next - Change to next state bvehaviour (infinite until we hit either a static - meaning wait until we get the next state - or 
        ///                play-through - go through its main beat clips before playing and see if there's a static) after this last beat clip
        /// </summary>
        public enum ExitBehaviour
        {
            /// <summary>
            /// I want this clip to finish playing its internal sequence before I change state (uses clips instead of explicitly moving the time cursor)
            /// </summary>
            PLAYTHROUGH,
            /// <summary>
            /// I don't want this clip to play its internal sequence and want to skip to the next state immediately after the time is it the end of the clip
            /// </summary>
            SKIPTONEXT
        }

        /// <summary>
        /// Set when a state change is requested; OnEndState consumes it once so the next clip
        /// boundary is let through instead of held or looped.
        /// </summary>
        [HideInInspector]
        public bool ShouldExecute = false;
        
        [HideInInspector]
        public double startTime;
        [HideInInspector]
        public double endTime;

        public StateBehaviour behaviour;
        public ExitBehaviour exitBehaviour;

        public string statName = "";

        public void MoveToClipStart(PlayableDirector director)
        {
            // Evaluate right after moving time so the graph reflects the new position at once
            // rather than on the next frame.
            director.time = startTime;
            director.Evaluate();
        }

        public void MoveToClipEnd(PlayableDirector director)
        {
            director.time = endTime;
            director.Evaluate();
        }

        /// <summary>
        /// Callback for when we enter this state
        /// </summary>
        public void OnEnterState(PlayableDirector director)
        {
            switch (behaviour)
            {
                // A paused state stops the director and rewinds to the clip's start, so it waits
                // there until the next state is requested.
                case StateBehaviour.PAUSE:
                    director.Pause();
                    MoveToClipStart(director);
                    break;
            }
        }

        /// <summary>
        /// If we are trying to move to another state (may or may not be the next, but could be)
        /// </summary>
        public void ContinueToNextState(PlayableDirector director)
        {
            ShouldExecute = true;
            switch (exitBehaviour)
            {
                // Jumps time to the clip end so the mixer sees the next clip become active;
                // PLAYTHROUGH leaves time running to reach it naturally.
                case ExitBehaviour.SKIPTONEXT:
                    MoveToClipEnd(director);
                    break;
            }
        }
        
        /// <summary>
        /// called when clip hits end or the time cursor is changed out of it somehow
        /// </summary>
        /// <returns>if we should actually end the clip and play the next one</returns>
        public bool OnEndState(PlayableDirector director)
        {
            // A pending request always wins over HOLD and LOOP, and is cleared so it applies to
            // one transition only.
            if (ShouldExecute)
            {
                ShouldExecute = false;
                return true;
            }
            
            switch (behaviour)
            {
                // Holding parks time at the clip end and pauses, refusing the transition until
                // ContinueToNextState is called.
                case StateBehaviour.HOLD:
                    MoveToClipEnd(director);
                    director.Pause();
                    Debug.Log("Wanto try Hold");
                    return false;
                case StateBehaviour.LOOP:
                    MoveToClipStart(director);
                    Debug.Log("Wanto try looping");
                    return false;
            }
            return true;
        }

    }

    //Mixer describing the current state's behaviour with its clips
    public class TimelineStateMixer : PlayableBehaviour
    {

        /// <summary>
        /// store the most recently active playable index
        /// </summary>
        int currentPlayableIndex = -1;

        PlayableDirector director;

        /// <summary>
        /// The director is taken from the graph's resolver; the ActionTimeline component, when
        /// present, gets a reference back to this mixer.
        /// </summary>
        public override void OnPlayableCreate(Playable playable)
        {
            director = playable.GetGraph().GetResolver() as PlayableDirector;
            _actionTimeLine = director.GetComponent<ActionTimeline>();
            if (_actionTimeLine != null)
            {
                _actionTimeLine.StateMixer = this;
            }
        }
        
        private int JumpToState
        {
            // -1 means no jump is pending, also when there is no ActionTimeline.
            get => _actionTimeLine != null ? _actionTimeLine.JumpToStateIndex : -1;
            set
            {
                if (_actionTimeLine != null)
                {
                    _actionTimeLine.JumpToStateIndex = value;
                }
            }
        }
        private ActionTimeline _actionTimeLine;
        private bool goToNextState = false;
        
        public void NextState()
        {
            // Play resumes a director left paused by PAUSE or HOLD, so the request is acted on in
            // ProcessFrame.
            goToNextState = true;
            director.Play();
        }

        public void SetStateUsingCurrent()
        {
            director.Play();
        }
        
        
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            var inputCount = playable.GetInputCount();

            //handle this first, ignore goToNextState and current state and just take us there
            if (JumpToState >= 0)
            {
                currentPlayableIndex = JumpToState;
            }
            
            // An index beyond the inputs, such as a stale jump target, is reset to no current
            // state.
            if (currentPlayableIndex >= inputCount)
            {
                currentPlayableIndex = -1;
                JumpToState = -1;
            }
            
            
            ScriptPlayable<TimelineStateBehaviour> scriptplay;
            TimelineStateBehaviour statescript = null;

            //only define state to use if there's actual state
            if (currentPlayableIndex >= 0)
            {
                //get current clip (previous)
                scriptplay = (ScriptPlayable<TimelineStateBehaviour>)playable.GetInput(currentPlayableIndex);
                statescript = scriptplay.GetBehaviour();

                // A jump rewinds to the target clip, enters it and clears the request, skipping
                // normal transition handling for this frame.
                if (JumpToState >= 0)
                {
                    statescript.MoveToClipStart(director);
                    statescript.OnEnterState(director);
                    JumpToState = -1;
                    return;
                }

                if (goToNextState)
                {
                    statescript.ContinueToNextState(director);
                    goToNextState = false;
                }
            }
            // The first input with weight above zero is taken as the active clip.
            for (var i = 0; i < inputCount; i++)
            {

                //if the current clip has a value and we are past it, then go back
                if (playable.GetInputWeight(i) > 0.0f)
                {
                    //we are past the current clip (so go back to it)
                    if (i < currentPlayableIndex)
                    {
                        // Time moved backwards to an earlier clip; adopt it without calling enter
                        // or end callbacks.
                        currentPlayableIndex = i;
                        return;
                    }

                    //we are already on the last one, do nothing, don't replay current state
                    if (i == currentPlayableIndex)
                    {
                        break;
                    }
                    
                    //we are switching away from the previous clip, check if the clip should stop, if not, stay here
                    if (currentPlayableIndex >= 0 && !statescript.OnEndState(director))
                        return;
                    
                    //head to the next state (forwards)
                    currentPlayableIndex = i;
                    
                    scriptplay = (ScriptPlayable<TimelineStateBehaviour>)playable.GetInput(currentPlayableIndex);
                    statescript = scriptplay.GetBehaviour();
                    
                    //trigger callback for entering next state
                    statescript.OnEnterState(director);

                    return;
                }
            }

        }


    }
    
}

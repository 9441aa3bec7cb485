using System.Collections.Generic;
using System.Reflection;
using TaleSpire;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class ActionTimelineTests
    {
        /// <summary>The control transition an emote's track drives (a creature's holds one, e.g. of a material).</summary>
        private sealed class Transition : ControlTransition
        {
            public float Value = 0.25f;
            public bool Started, Ended;
            public override void UpdateTransition(float value) => Value = value;
            public override void StartTransition() => Started = true;
            public override void EndTransition() => Ended = true;
            public override void OnSetup(ActionTimeline actionTimeline) { }
            public override float GetTransitionValue() => Value;
        }

        /// <summary>
        /// An emote (an ActionTimeline and its director) played: its state track enters a state per clip (the second
        /// one pauses the emote at its start) and its transition track drives the transition bound to it, which gets
        /// its value back when the emote stops.
        /// </summary>
        [Fact]
        public void AnEmotePlaysItsStatesAndTransitionUntilItsPauseState()
        {
            var emote = new GameObject("Emote");
            emote.SetActive(false);
            var director = emote.AddComponent<PlayableDirector>();
            var action = emote.AddComponent<ActionTimeline>();
            var transition = new GameObject("Transition").AddComponent<Transition>();
            transition.transform.SetParent(emote.transform, false);
            try
            {
                // The emote's timeline, as its asset holds it.
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                Track<TimelineStateTrack>(timeline, Clip(0, 0.5, State(TimelineStateBehaviour.StateBehaviour.NONE)), Clip(0.5, 0.5, State(TimelineStateBehaviour.StateBehaviour.PAUSE)));
                var controls = Track<ControlTransitionTrack>(timeline, Clip(0, 1, ScriptableObject.CreateInstance<ControlTransitionClip>()));
                director.playableAsset = timeline;
                director.SetGenericBinding(controls, transition);
                emote.SetActive(true);
                action.Setup(null);

                action.Play();
                for (int i = 0; i < 8; i++)
                    PlayerLoop.RunFrame(0.1f);

                Assert.True(transition.Started);
                Assert.Equal(1f, transition.Value);
                Assert.Equal(0.5, director.time);

                director.Stop();
                Assert.True(transition.Ended);
                Assert.Equal(0.25f, transition.Value);
            }
            finally
            {
                Object.DestroyImmediate(emote);
            }
        }

        /// <summary>
        /// A creature's emote sent to a state it lacks (a persistent emote's JumpToState(1), its timeline of one state):
        /// the jump is dropped and the emote plays from its first state, whose HOLD holds it at that state's end.
        /// </summary>
        [Fact]
        public void AJumpToAStateTheEmoteLacksIsDroppedAndItsHoldHolds()
        {
            var emote = new GameObject("Emote");
            emote.SetActive(false);
            var director = emote.AddComponent<PlayableDirector>();
            var action = emote.AddComponent<ActionTimeline>();
            try
            {
                var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
                Track<TimelineStateTrack>(timeline, Clip(0, 0.5, State(TimelineStateBehaviour.StateBehaviour.HOLD)), Clip(0.5, 0.5, State(TimelineStateBehaviour.StateBehaviour.NONE)));
                director.playableAsset = timeline;
                emote.SetActive(true);
                action.Setup(null);

                action.JumpToState(2);
                for (int i = 0; i < 8; i++)
                    PlayerLoop.RunFrame(0.1f);

                Assert.Equal(0.5, director.time);
            }
            finally
            {
                Object.DestroyImmediate(emote);
            }
        }

        private static TimelineStateClip State(TimelineStateBehaviour.StateBehaviour behaviour)
        {
            var state = ScriptableObject.CreateInstance<TimelineStateClip>();
            state.behaviour = behaviour;
            return state;
        }

        private static TimelineClip Clip(double start, double duration, PlayableAsset asset) => new TimelineClip { start = start, duration = duration, asset = asset };

        private static T Track<T>(TimelineAsset timeline, params TimelineClip[] clips) where T : TrackAsset
        {
            var track = ScriptableObject.CreateInstance<T>();
            ((List<TimelineClip>)typeof(TrackAsset).GetField("m_Clips", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(track)).AddRange(clips);
            ((List<TrackAsset>)typeof(TimelineAsset).GetField("m_Tracks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timeline)).Add(track);
            return track;
        }
    }
}

/*
 * Tests state machines hosted on MonoBehaviours. Lamp has a default state and switches on Flip
 * messages, while Dimmer has no default and waits for an explicit switch. Keeper is a singleton
 * machine that is set up through a SingletonHub on its parent. States log or count their Begin,
 * Update and End calls, so each fact can compare the exact order of transitions with an expected
 * list.
 */
using System;
using System.Collections.Generic;
using Bounce.Singletons;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests016
{
    public class Lamp : StateMBehaviour<Lamp>
    {
        public class Flip : Message { }
        public class Hum : Message { }

        public readonly List<string> Log = new List<string>();

        protected override void OnInit()
        {
            // The true flag makes Dark the default state, which is entered when the component
            // wakes.
            AddState<Dark>(true);
            AddState<Lit>();
        }

        public class Dark : State
        {
            public Dark()
            {
                // Handlers are registered in the state's constructor: Flip switches to Lit, and
                // Hum is accepted and does nothing.
                ListenAndSwitch<Flip, Lit>();
                Ignore<Hum>();
            }

            public override void Begin() { Parent.Log.Add("dark"); }
        }

        public class Lit : State
        {
            public Lit()
            {
                ListenAndSwitch<Flip, Dark>();
            }

            public override void Begin() { Parent.Log.Add("lit"); }
            public override void Update() { Parent.Log.Add("lit.update"); }
            /// <summary>
            /// End receives the next state, and logging here shows exactly when Lit was left.
            /// </summary>
            public override void End(State next) { Parent.Log.Add("lit.end"); }
        }
    }

    public class Dimmer : StateMBehaviour<Dimmer>
    {
        public readonly List<string> Log = new List<string>();

        protected override void OnInit()
        {
            // Low is added without the default flag, so the machine starts with no current state.
            AddState<Low>();
        }

        public void TurnOn() { SwitchState<Low>(); }

        public class Low : State
        {
            public override void Begin() { Parent.Log.Add("low"); }
        }
    }

    public class Keeper : SingletonStateMBehaviour<Keeper>
    {
        public class Wake : Message { }

        public int SetupInternals, InstanceSetups, InstanceDestroys;

        protected override void OnSetupInternals()
        {
            SetupInternals++;
            // States are registered during the internal setup, which runs once, with Asleep as the
            // default.
            AddState<Asleep>(true);
            AddState<Up>();
        }

        protected override void OnInstanceSetup() { InstanceSetups++; }
        protected override void OnInstanceDestroy() { InstanceDestroys++; }

        public class Asleep : State
        {
            public Asleep() { ListenAndSwitch<Wake, Up>(); }
        }

        public class Up : State
        {
            /// <summary>
            /// Up accepts a repeated Wake silently, so a second Wake does not throw.
            /// </summary>
            public Up() { Ignore<Wake>(); }
        }
    }

    [Collection("016_UnityEngine")]
    public class StateMBehaviourTests
    {
        [Fact]
        public void AwakeBeginsTheDefaultStateAndMessagesSwitch()
        {
            Lamp lamp = new GameObject("lamp").AddComponent<Lamp>();

            Assert.True(lamp.CurrentStateIs<Lamp.Dark>());
            Assert.Equal(new[] { "dark" }, lamp.Log);

            lamp.Msg<Lamp.Hum>();
            // Hum is ignored in Dark, so the log is unchanged.
            Assert.Equal(new[] { "dark" }, lamp.Log);

            lamp.Msg<Lamp.Flip>();
            // Two Flips go Dark to Lit and back. Dark has no End override, so the log gains only
            // "lit", "lit.end", "dark".
            lamp.Msg<Lamp.Flip>();

            Assert.True(lamp.CurrentStateIsOneOf<Lamp.Lit, Lamp.Dark>());
            Assert.True(lamp.CurrentStateIs<Lamp.Dark>());
            Assert.Equal(new[] { "dark", "lit", "lit.end", "dark" }, lamp.Log);
        }

        [Fact]
        public void FramesUpdateOnlyTheCurrentState()
        {
            Lamp lamp = new GameObject("lamp").AddComponent<Lamp>();
            // Dark defines no Update, so a frame adds nothing to the log.
            PlayerLoop.RunFrame(0f);
            Assert.Equal(new[] { "dark" }, lamp.Log);

            lamp.Msg<Lamp.Flip>();
            PlayerLoop.RunFrame(0f);
            // Only the current state, Lit, receives the frame's update.
            Assert.Equal(new[] { "dark", "lit", "lit.update" }, lamp.Log);
            UnityEngine.Object.DestroyImmediate(lamp.gameObject);
        }

        [Fact]
        public void MachineWithoutDefaultStateEntersItsFirstState()
        {
            Dimmer dimmer = new GameObject("dimmer").AddComponent<Dimmer>();
            Assert.Null(dimmer.CurrentState);

            dimmer.TurnOn();

            Assert.True(dimmer.CurrentStateIs<Dimmer.Low>());
            Assert.Equal(new[] { "low" }, dimmer.Log);
        }

        [Fact]
        public void UnhandledMessageThrows()
        {
            Lamp lamp = new GameObject("lamp").AddComponent<Lamp>();
            // After Flip the lamp is in Lit, which neither listens for Hum nor ignores it, so
            // sending Hum throws.
            lamp.Msg<Lamp.Flip>();

            Assert.Throws<Exception>(() => lamp.Msg<Lamp.Hum>());
        }
    }

    [Collection("016_UnityEngine")]
    public class SingletonStateMBehaviourTests
    {
        [Fact]
        public void HubSetsUpTheSingletonStateMachineAndTearsItDown()
        {
            Assert.False(Keeper.HasInstance);
            Assert.Throws<Exception>(() => Keeper.Instance);

            var hub = new GameObject("hub");
            hub.SetActive(false);
            var child = new GameObject("keeper");
            child.transform.SetParent(hub.transform);
            Keeper keeper = child.AddComponent<Keeper>();
            hub.AddComponent<SingletonHub>();

            Keeper.State changedTo = null, willTo = null;
            // These handlers are attached to the static events before setup; later checks show
            // that clearing the instance detaches them.
            Keeper.OnStateChange += s => changedTo = s;
            Keeper.OnStateWillTransition += (f, t) => willTo = t;

            hub.SetActive(true);

            // Activating the hub alone makes keeper the instance, runs its internal setup once and
            // enters the default state, all before any frame runs.
            Assert.Same(keeper, Keeper.Instance);
            Assert.Equal(1, keeper.SetupInternals);
            Assert.True(keeper.CurrentStateIs<Keeper.Asleep>());

            // The hub's Start runs Init.
            PlayerLoop.RunFrame(0f);
            Assert.Equal(1, keeper.InstanceSetups);

            keeper.Msg<Keeper.Wake>();
            // The second Wake arrives in Up, which ignores it.
            keeper.Msg<Keeper.Wake>();

            Assert.True(keeper.CurrentStateIs<Keeper.Up>());
            Assert.Same(keeper.CurrentState, changedTo);

            // Destroying the hub takes the child with it and clears the singleton.
            UnityEngine.Object.DestroyImmediate(hub);

            Assert.False(Keeper.HasInstance);
            Assert.Null(Keeper.InstanceOrNull);

            // ClearInstance also dropped the old listeners of the static transition and change events.
            changedTo = null;
            willTo = null;
            Keeper next = new GameObject("next keeper").AddComponent<Keeper>();
            // A fresh keeper is set up by hand and woken; the old handlers must not fire.
            next.Setup();
            next.Msg<Keeper.Wake>();
            Assert.Same(next, Keeper.Instance);
            Assert.True(next.CurrentStateIs<Keeper.Up>());
            Assert.Null(changedTo);
            Assert.Null(willTo);
            // Clearing leaves no Keeper instance behind for later facts.
            next.ClearInstance();
        }
    }
}

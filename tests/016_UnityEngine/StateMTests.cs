/*
 * Tests the plain state machines. Door is a StateM built from nested State classes that register
 * their message handlers in their constructors. One of its states takes a string pulled out of the
 * message that switched to it. Twice exists only to trigger registration errors. The
 * SimpleStateMachine tests pair an enum key with SimpleState objects whose toggle callbacks switch
 * the machine, and counters record Begin and End so each transition can be checked.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests016
{
    public class Door : StateM<Door>
    {
        public readonly List<string> Log = new List<string>();

        public class Open : Message { }
        public class Knock : Message { }
        public class Lock : Message { public string Key; }
        public class Slam : Message { }

        /// <summary>
        /// States are registered in the constructor, so a new Door is already in Closed with no
        /// further call.
        /// </summary>
        public Door() : base(false)
        {
            AddState<Closed>(true);
            AddState<Opened>();
            // Locked is given the explicit ID 7 instead of its registration position.
            AddState<Locked>(7);
        }

        public class Closed : State
        {
            public Closed()
            {
                ListenAndSwitch<Open, Opened>();
                // The lambda pulls Key out of the Lock message, and that string is handed to
                // Locked's Begin.
                ListenAndSwitch<Lock, Locked, string>(m => m.Key);
                // Knock is accepted in Closed but causes no transition and no log entry.
                Ignore<Knock>();
            }

            public override void Begin() { Parent.Log.Add("closed.begin"); }
            public override void End() { Parent.Log.Add("closed.end"); }
        }

        public class Opened : State
        {
            public Opened()
            {
                // The switch is made inside a plain Listen handler rather than through
                // ListenAndSwitch, and the resulting transition is the same.
                Listen<Slam>(_ => SwitchState<Closed>());
            }

            public override void Begin() { Parent.Log.Add("opened.begin"); }
            public override void End() { Parent.Log.Add("opened.end"); }
        }

        public class Locked : State<string>
        {
            /// <summary>
            /// This Begin overload receives the string extracted from the message.
            /// </summary>
            public override void Begin(string key) { Parent.Log.Add("locked:" + key); }
        }
    }

    [Collection("016_UnityEngine")]
    public class StateMTests
    {
        [Fact]
        public void MessageSwitchesStateAndIgnoredMessageDoesNothing()
        {
            var door = new Door();
            Assert.True(door.CurrentStateIs<Door.Closed>());

            door.Msg<Door.Knock>();
            Assert.True(door.CurrentStateIs<Door.Closed>());
            // The empty log shows that entering the default state at construction does not call
            // its Begin.
            Assert.Empty(door.Log);

            door.Msg<Door.Open>();
            Assert.True(door.CurrentStateIs<Door.Opened>());
            Assert.Equal(new[] { "closed.end", "opened.begin" }, door.Log);

            // Msg also accepts a message instance, not only a type argument.
            door.Msg(new Door.Slam());
            Assert.True(door.CurrentStateIs<Door.Closed>());
            Assert.Equal(new[] { "closed.end", "opened.begin", "opened.end", "closed.begin" }, door.Log);
        }

        [Fact]
        public void UnhandledMessageThrows()
        {
            var door = new Door();
            var e = Assert.Throws<Exception>(() => door.Msg<Door.Slam>());
            Assert.Contains("No handler", e.Message);
        }

        [Fact]
        public void SwitchWithArgumentPassesTheExtractedValue()
        {
            var door = new Door();
            door.Msg(new Door.Lock { Key = "brass" });

            Assert.True(door.CurrentStateIs<Door.Locked>());
            // CurrentStateID reports the explicit 7 given at registration.
            Assert.Equal(7, door.CurrentStateID);
            Assert.Equal("locked:brass", door.Log[^1]);
        }

        [Fact]
        public void StateIdsFollowRegistrationAndEventsFire()
        {
            var door = new Door();
            // States without an explicit ID take their registration position, so Closed is 0 and
            // Opened is 1.
            Assert.Equal(0, door.StateID<Door.Closed>());
            Assert.Equal(1, door.StateID<Door.Opened>());
            // Open is a message type, not a registered state, so asking for its ID throws.
            Assert.Throws<Exception>(() => door.StateID<Door.Open>());

            Door.State from = null, to = null, changed = null;
            // The transition event receives both the old and the new state, while the change event
            // receives only the new one.
            door.OnStateWillTransition += (f, t) => { from = f; to = t; };
            door.OnStateChange += s => changed = s;
            door.Msg<Door.Open>();

            Assert.True(from.Is<Door.Closed>());
            Assert.True(to.Is<Door.Opened>());
            Assert.Same(to, changed);
            // IsOneOf is true when any of the listed types matches.
            Assert.True(to.IsOneOf<Door.Locked, Door.Opened>());
        }

        private class Twice : StateM<Twice>
        {
            public class Ping : Message { }
            public Twice(int mode) : base(false)
            {
                // Mode 0 reuses ID 3 for two states, mode 1 registers A twice, and mode 2 marks
                // two defaults; each of these must throw.
                if (mode == 0) { AddState<A>(3, true); AddState<B>(3); }
                if (mode == 1) { AddState<A>(3, true); AddState<A>(4); }
                if (mode == 2) { AddState<A>(true); AddState<B>(true); }
                if (mode == 3) { AddState<Bad>(); }
            }
            public class A : State { }
            public class B : State { }
            /// <summary>
            /// Bad listens for Ping and then also ignores it, which is a second definition for the
            /// same message.
            /// </summary>
            public class Bad : State { public Bad() { Listen<Ping>(_ => { }); Ignore<Ping>(); } }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void DuplicateRegistrationsThrow(int mode)
        {
            Assert.Throws<Exception>(() => new Twice(mode));
        }

        [Fact]
        public void StateListeningTwiceForAMessageCannotBeAdded()
        {
            // The error is raised in Bad's constructor but arrives wrapped in
            // TargetInvocationException, so the inner message is checked.
            var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => new Twice(3));
            Assert.Contains("handler has already been defined", e.InnerException.Message);
        }
    }

    public class Light
    {
        public class Toggle : SimpleMessage<Toggle> { }
        public enum Mode { Off, On }

        public class ModeState : SimpleState
        {
            public int Begins, Ends, Toggles;
            public ModeState(string name, Action onToggle) : base(name)
            {
                // Each toggle bumps the counter and then runs the callback passed in, which
                // switches the machine.
                Listen<Toggle>(_ => { Toggles++; onToggle(); });
            }
            public override void Begin() { Begins++; }
            public override void End() { Ends++; }
        }
    }

    [Collection("016_UnityEngine")]
    public class SimpleStateMachineTests
    {
        [Fact]
        public void ToggleMessageSwitchesBetweenStates()
        {
            var machine = new SimpleStateMachine<Light.ModeState, Light.Mode>();
            var off = new Light.ModeState("off", () => machine.SwitchState(Light.Mode.On));
            var on = new Light.ModeState("on", () => machine.SwitchState(Light.Mode.Off));
            machine.AddState(Light.Mode.Off, off);
            machine.AddState(Light.Mode.On, on);

            // The first state added is current before any switch.
            Assert.Same(off, machine.GetState());
            machine.Msg(new Light.Toggle());

            Assert.Equal(Light.Mode.On, machine.CurrentState);
            Assert.Same(on, machine.GetState());
            // The toggle ended off once and began on once.
            Assert.Equal(1, off.Ends);
            Assert.Equal(1, on.Begins);

            // Switching to the state that is already current does nothing, so on's Begin count
            // stays 1.
            machine.SwitchState(Light.Mode.On);
            Assert.Equal(1, on.Begins);

            machine.Msg(new Light.Toggle());
            Assert.Equal(Light.Mode.Off, machine.CurrentState);
            // GetAccessSpecificState fetches a state by key whether or not it is current.
            Assert.Same(on, machine.GetAccessSpecificState(Light.Mode.On));
        }

        [Fact]
        public void FirstSwitchToTheInitialStateBeginsIt()
        {
            var machine = new SimpleStateMachine<Light.ModeState, Light.Mode>();
            var off = new Light.ModeState("off", () => { });
            machine.AddState(Light.Mode.Off, off);
            machine.AddState(Light.Mode.On, new Light.ModeState("on", () => { }));

            // Off is already current, yet the first explicit switch to it still runs Begin once;
            // the second switch does nothing, and End never runs.
            machine.SwitchState(Light.Mode.Off);
            machine.SwitchState(Light.Mode.Off);

            Assert.Equal(1, off.Begins);
            Assert.Equal(0, off.Ends);
        }

        [Fact]
        public void StateWithoutHandlerThrows()
        {
            var state = new SimpleState("empty");
            // A state with no listener throws on any message.
            Assert.Throws<Exception>(() => state.Msg(new Light.Toggle()));
        }

        [Fact]
        public void SecondListenForSameMessageThrows()
        {
            var state = new SimpleState("twice");
            state.Listen<Light.Toggle>(_ => { });
            Assert.Throws<Exception>(() => state.Listen<Light.Toggle>(_ => { }));
        }

        [Fact]
        public void UnknownStateIsRefused()
        {
            var machine = new SimpleStateMachine<SimpleState, Light.Mode>();
            var off = new SimpleState("off");
            machine.AddState(Light.Mode.Off, off);
            // A second state under an existing key is not thrown on, and off stays the registered
            // state.
            machine.AddState(Light.Mode.Off, new SimpleState("again"));
            // Switching to a key that was never added leaves the machine in Off.
            machine.SwitchState(Light.Mode.On);

            Assert.Equal(Light.Mode.Off, machine.CurrentState);
            Assert.Same(off, machine.GetState());
        }
    }
}

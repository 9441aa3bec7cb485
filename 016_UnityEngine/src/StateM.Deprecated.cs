/*
 * Implements a generic finite state machine in which each state is an object created once per
 * machine and registered under both its runtime type and a byte code. A concrete machine closes
 * the self-referencing generic over itself and a state base class, registers its states with
 * AddState, then drives the current state through Update and routes message objects with Msg. Each
 * state keeps its own table from message type to handler, so the same message can be handled,
 * ignored or rejected depending on which state is current. Switching ends the old state, raises
 * the transition and change events, then calls Begin on the new state, optionally with a typed
 * argument.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class StateM<StateMKind, StateKind>
  where StateMKind : StateM<StateMKind, StateKind>
  where StateKind : StateM<StateMKind, StateKind>.BaseState {
  public abstract class Message { }

  /// <summary>
  /// Base for every state; the constructor fixes Type and Name from the runtime class, and Init
  /// must run before any message or switch call because those go through Parent.
  /// </summary>
  public abstract class BaseState {
    public Type Type { get; private set; }
    public byte ID { get; private set; }
    public string Name { get; private set; }
    public StateMKind Parent { get; private set; }

    /// <summary>
    /// Maps a message type to a boxed Action of that type, or to null for a message that is
    /// deliberately ignored; each type can be registered once per state.
    /// </summary>
    private Dictionary<Type, object> _handlers = new Dictionary<Type, object>();

    public BaseState() {
      Type = GetType();
      Name = Type.Name;
    }

    public void Init(StateM<StateMKind, StateKind> stateM, byte id) {
      Parent = (StateMKind)stateM;
      ID = id;
    }

    /// <summary>
    /// Registering a second handler for the same message type throws, which also covers Ignore
    /// after Listen or the reverse.
    /// </summary>
    public void Listen<T>(Action<T> handler) where T : Message {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      _handlers[typeof(T)] = handler;
    }

    public void ListenAndSwitch<T, U>() where T : Message where U : StateKind {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      // The message itself is discarded; only its arrival matters.
      var action = new Action<T>((x) => SwitchState<U>());
      _handlers[typeof(T)] = action;
    }

    public void ListenAndSwitch<T, U>(System.Action beforeSwitch) where T : Message where U : StateKind {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      var action = new Action<T>((x) => {
        beforeSwitch?.Invoke();
        SwitchState<U>();
      });
      _handlers[typeof(T)] = action;
    }

    /// <summary>
    /// The extractor turns the incoming message into the argument that U's Begin receives, so T and
    /// V can be unrelated types.
    /// </summary>
    public void ListenAndSwitch<T, U, V>(Func<T, V> messageExtractor) where T : Message where U : IBaseState<V>, StateKind {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      var action = new Action<T>((x) => SwitchState<U, V>(messageExtractor(x)));
      _handlers[typeof(T)] = action;
    }

    public void ListenAndSwitch<T, U, V>() where T : Message where U : IBaseState<V>, StateKind where V : T {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      // The cast is checked at call time: a T that is not actually a V throws InvalidCastException
      // before any state change happens.
      var action = new Action<T>((x) => SwitchState<U, V>((V)x));
      _handlers[typeof(T)] = action;
    }

    /// <summary>
    /// Compares exact runtime types, so a state deriving from T does not count as T.
    /// </summary>
    public bool Is<T>() {
      return typeof(T) == Type;
    }

    public bool IsOneOf<T>() {
      return typeof(T) == Type;
    }

    public bool IsOneOf<T, U>() {
      return typeof(T) == Type || typeof(U) == Type;
    }

    public bool IsOneOf<T, U, V>() {
      return typeof(T) == Type || typeof(U) == Type || typeof(V) == Type;
    }
    public bool IsOneOf<T, U, V, W>() {
      return typeof(T) == Type || typeof(U) == Type || typeof(V) == Type || typeof(W) == Type;
    }

    /// <summary>
    /// Registers a null handler, which Msg treats as a silent no-op rather than a missing handler.
    /// </summary>
    public void Ignore<T>() where T : Message {
      Listen<T>(null);
    }

    public void Ignore<T, U>() where T : Message where U : Message {
      Listen<T>(null);
      Listen<U>(null);
    }

    public void Ignore<T, U, V>() where T : Message where U : Message where V : Message {
      Listen<T>(null);
      Listen<U>(null);
      Listen<V>(null);
    }

    public void Ignore<T, U, V, W>() where T : Message where U : Message where V : Message where W : Message {
      Listen<T>(null);
      Listen<U>(null);
      Listen<V>(null);
      Listen<W>(null);
    }

    public void Ignore<T, U, V, W, X>() where T : Message where U : Message where V : Message where W : Message where X : Message {
      Listen<T>(null);
      Listen<U>(null);
      Listen<V>(null);
      Listen<W>(null);
      Listen<X>(null);
    }

    /// <summary>
    /// Looks up the handler by the static type argument T, not the message's runtime type, so a
    /// derived message passed as its base type reaches the base type's handler.
    /// </summary>
    public void Msg<T>(T msg) where T : Message {
      if (Parent._noisy) {
        Debug.Log("STATEM(" + Parent.GetType().FullName + "): " + Name + " received " + typeof(T).FullName + " message");
      }
      object handler;
      if (_handlers.TryGetValue(typeof(T), out handler)) {
        // A null entry came from Ignore and swallows the message.
        if (handler == null) { return; }
        ((Action<T>)handler)(msg);
      }
      else {
        // A message type with no entry at all is an error in this state rather than being dropped.
        throw new Exception("No handler found for " + typeof(T).FullName + " message when in State " + Name);
      }
    }

    public void Msg<V>() where V : Message, new() {
      Msg<V>(new V());
    }

    public void SwitchState(byte id) {
      Parent.SwitchState(id);
    }

    public void SwitchState<T>() where T : StateKind {
      Parent.SwitchState<T>();
    }

    public void SwitchState<T, Y>(Y arg) where T : IBaseState<Y>, StateKind {
      Parent.SwitchState<T, Y>(arg);
    }

    public virtual void Begin() { }
    public virtual void End() { }
    public virtual void Update() { }

  }

  /// <summary>
  /// Implemented by states that need an argument when entered; the SwitchState overloads taking a Y
  /// call Begin(Y) instead of Begin().
  /// </summary>
  public interface IBaseState<S> {
    void Begin(S arg);
  }

  /// <summary>
  /// Raised with the old and new state, then OnStateChange with the new one; when the default state
  /// is set the old value is null.
  /// </summary>
  public event Action<StateKind, StateKind> OnStateWillTransition;
  public event Action<StateKind> OnStateChange;

  public StateKind CurrentState { get; private set; }
  /// <summary>
  /// Throws NullReferenceException until a current state exists.
  /// </summary>
  public byte CurrentStateID { get { return CurrentState.ID; } }

  /// <summary>
  /// Code given to AddState calls that omit one; kept one above the highest code registered so far.
  /// </summary>
  private byte _nextStateCode;

  private bool _noisy;

  private Dictionary<Type, StateKind> _stateLookup = new Dictionary<Type, StateKind>();
  private Dictionary<byte, StateKind> _stateIdLookup = new Dictionary<byte, StateKind>();

  public StateM(bool noisy = false) {
    _noisy = noisy;
  }

  /// <summary>
  /// Builds one instance of T, binds it to this machine and registers it by type and by code; a
  /// duplicate type or code throws before the instance is created.
  /// </summary>
  protected void AddState<T>(byte stateCode, bool defaultState = false) where T : StateKind, new() {
    var type = typeof(T);
    if (_stateLookup.ContainsKey(type)) {
      throw new System.Exception("Already contains this state: " + type.FullName);
    }
    if (_stateIdLookup.ContainsKey(stateCode)) {
      throw new System.Exception("The state" + type.FullName + "already uses a state with the code " + stateCode.ToString());
    }
    var state = new T();
    state.Init(this, stateCode);

    // Example: with _nextStateCode 2 and stateCode 7, Max gives 7 and the next automatic code
    // becomes 8; a stateCode of 255 yields 256, which Convert.ToByte rejects with an
    // OverflowException before the state is added to either lookup.
    _nextStateCode = System.Convert.ToByte(Mathf.Max(_nextStateCode, stateCode) + 1);
    _stateLookup.Add(type, state);
    _stateIdLookup.Add(state.ID, state);

    // Only one default may be set; the events fire here, but this method does not call Begin on
    // it.
    if (defaultState) {
      if (CurrentState == null) {
        CurrentState = state;
        if (_noisy || StateMOptions.MakeAllNoisy) {
          Debug.Log("STATEM(" + GetType().FullName + "): Setting default state to " + state.Name);
        }
        OnStateWillTransition?.Invoke(default(StateKind), state);
        OnStateChange?.Invoke(state);
      }
      else {
        throw new System.Exception("Default state already set");
      }
    }
  }

  protected void AddState<T>(bool defaultState = false) where T : StateKind, new() {
    AddState<T>(_nextStateCode, defaultState);
  }

  /// <summary>
  /// Reference equality makes re-entering the current state a no-op with no End, Begin or events.
  /// </summary>
  protected void SwitchState<T>(T toState) where T : BaseState, StateKind {
    if (CurrentState == toState) { return; }
    var fromState = CurrentState;
    if (_noisy || StateMOptions.MakeAllNoisy) {
      Debug.Log("STATEM(" + GetType().FullName + "): Switching from " + fromState.Name + " to " + toState.Name);
    }
    // With no prior state there is nothing to End, so the new state is simply installed.
    if (fromState == null) { CurrentState = toState; }
    else if (fromState != toState) {
      fromState.End();
      CurrentState = toState;
    }
    // Listeners see CurrentState already updated, and run before the new state's Begin.
    OnStateWillTransition?.Invoke(fromState, toState);
    OnStateChange?.Invoke(toState);
    toState.Begin();
  }

  protected void SwitchState<T, Y>(T toState, Y arg) where T : IBaseState<Y>, StateKind {
    if (CurrentState == toState) { return; }
    var fromState = CurrentState;
    if (_noisy || StateMOptions.MakeAllNoisy) {
      Debug.Log("STATEM(" + GetType().FullName + "): Switching from " + fromState.Name + " to " + toState.Name);
    }
    if (fromState == null) { CurrentState = toState; }
    else if (fromState != toState) {
      fromState.End();
      CurrentState = toState;
    }
    OnStateWillTransition?.Invoke(fromState, toState);
    OnStateChange?.Invoke(toState);
    toState.Begin(arg);
  }

  /// <summary>
  /// Returns false without any callbacks when the id is already current; an unknown id throws. A
  /// State&lt;X&gt; reached this way gets the argument-free Begin, which throws.
  /// </summary>
  protected bool SwitchState(byte id) {
    if (CurrentState != null && CurrentStateID == id) { return false; }
    if (!_stateIdLookup.TryGetValue(id, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    SwitchState(state);
    return true;
  }

  /// <summary>
  /// The same-state check is by exact type; the cast to T holds because the lookup key is
  /// typeof(T).
  /// </summary>
  bool SwitchState<T, Y>(Y arg) where T : IBaseState<Y>, StateKind {
    var type = typeof(T);
    if (CurrentState != null && CurrentState.Type == type) { return false; }
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    SwitchState((T)state, arg);
    return true;
  }

  bool SwitchState<T>() where T : StateKind {
    var type = typeof(T);
    if (CurrentState != null && CurrentState.Type == type) { return false; }
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    SwitchState(state);
    return true;
  }

  /// <summary>
  /// Exact type match, so subclasses of T do not count, and it throws if no state is current.
  /// </summary>
  public bool CurrentStateIs<T>() {
    return CurrentState.Type == typeof(T);
  }

  public byte StateID<T>() {
    var type = typeof(T);
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    return state.ID;
  }

  public void Msg<V>(V msg) where V : Message {
    CurrentState.Msg(msg);
  }

  public void Msg<V>() where V : Message, new() {
    CurrentState.Msg(new V());
  }

  /// <summary>
  /// The owner must call this each frame; it throws while no state is current.
  /// </summary>
  public void Update() {
    CurrentState.Update();
  }

}

public class StateM : StateM<StateM, StateM.State> {
  public StateM(bool noisy) : base(noisy) { }

  public abstract class State : BaseState { }

  public abstract class State<X> : State, IBaseState<X> {

    public abstract void Begin(X arg);

    /// <summary>
    /// Sealed so a State&lt;X&gt; can only be entered through a switch that supplies its argument;
    /// the argument-free path throws.
    /// </summary>
    public sealed override void Begin() {
      throw new Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
    }
  }
}

/// <summary>
/// Lets a derived machine name itself as StateMKind, so Parent is typed as that subclass.
/// </summary>
public class StateM<StateMKind> : StateM<StateMKind, StateM<StateMKind>.State>
  where StateMKind : StateM<StateMKind, StateM<StateMKind>.State> {
  public StateM(bool noisy) : base(noisy) { }

  public abstract class State : BaseState { }

  public abstract class State<X> : State, IBaseState<X> {

    public abstract void Begin(X arg);

    public sealed override void Begin() {
      throw new Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
    }
  }
}

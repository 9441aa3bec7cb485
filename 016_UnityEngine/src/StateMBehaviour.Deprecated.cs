/*
 * Implements the same type-keyed state machine as a Unity MonoBehaviour, so the engine's Awake,
 * Update and LateUpdate callbacks drive it instead of the owner. On the first Awake the subclass's
 * OnInit registers states with AddState, after which the default state's Begin runs once unless
 * suppressed. Each frame Update forwards to the current state and then to OnUpdate, and LateUpdate
 * forwards to the state's LateUpdate. Messages go to the current state's per-type handler table,
 * and switches end the old state, begin the new one and raise events plus an internal hook,
 * counting each real transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public abstract class StateMBehaviour<StateMKind, StateKind> : MonoBehaviour
  where StateMKind : StateMBehaviour<StateMKind, StateKind>
  where StateKind : StateMBehaviour<StateMKind, StateKind>.BaseState {
  public abstract class Message { }

  public abstract class BaseState {
    public byte ID { get; private set; }
    public StateMKind Parent { get; private set; }
    /// <summary>
    /// Set once from the runtime class in the constructor; Name is the short class name used in log
    /// lines.
    /// </summary>
    public readonly Type Type;
    public readonly string Name;

    /// <summary>
    /// Built in Init as the machine's type name joined to the state name, with _updateName derived
    /// from it.
    /// </summary>
    private string _name;
    private string _updateName;
    private Dictionary<Type, object> _handlers = new Dictionary<Type, object>();

    public BaseState() {
      Type = GetType();
      Name = Type.Name;
    }

    public void Init(StateMBehaviour<StateMKind, StateKind> stateM, byte id) {
      Parent = (StateMKind)stateM;
      ID = id;
      _name = Parent._name + "." + Name;
      _updateName = _name + ".Update";
    }

    /// <summary>
    /// A message type can be registered only once per state; a second Listen, Ignore or
    /// ListenAndSwitch for it throws.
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
      // Discards the message and switches to U; the switch is skipped if U is already current.
      var action = new Action<T>((x) => SwitchState<U>());
      _handlers[typeof(T)] = action;
    }

    public void ListenAndSwitch<T, U>(System.Action beforeSwitch) where T : Message where U : StateKind {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      var action = new Action<T>((x) => {
        // The callback runs before the switch, while the receiving state is still current.
        beforeSwitch?.Invoke();
        SwitchState<U>();
      });
      _handlers[typeof(T)] = action;
    }

    public void ListenAndSwitch<T, U, V>(Func<T, V> messageExtractor) where T : Message where U : IBaseState<V>, StateKind {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      // The extractor converts the message into the value passed to U's Begin, so U may take a
      // different type from the message.
      var action = new Action<T>((x) => SwitchState<U, V>(messageExtractor(x)));
      _handlers[typeof(T)] = action;
    }

    public void ListenAndSwitch<T, U, V>() where T : Message where U : IBaseState<T>, StateKind where V : T {
      if (_handlers.ContainsKey(typeof(T))) {
        throw new Exception("handler has already been defined for " + typeof(T).FullName);
      }
      // Hands the message itself to U's Begin(T); U must implement IBaseState of the message type.
      var action = new Action<T>((x) => SwitchState<U, T>(x));
      _handlers[typeof(T)] = action;
    }

    /// <summary>
    /// Exact runtime type equality; a subclass of T does not match.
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
    /// A null handler makes Msg return silently instead of throwing for this message type.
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
    /// Dispatch uses the static T, so a message passed through a base-typed variable looks up the
    /// base type's handler.
    /// </summary>
    public void Msg<T>(T msg) where T : Message {
      if (Parent.Noisy || StateMOptions.MakeAllNoisy) {
        Debug.Log("STATEM(" + Parent.GetType().FullName + "): " + Name + " received " + typeof(T).FullName + " message whilst in the "+Name+" state");
      }
      object handler;
      if (_handlers.TryGetValue(typeof(T), out handler)) {
        if (handler == null) { return; }
        ((Action<T>)handler)(msg);
      }
      else {
        // A message type never registered in this state is treated as an error.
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

    /// <summary>
    /// Called from the machine's Unity Update and LateUpdate to reach the overridable per-state
    /// methods.
    /// </summary>
    internal void AroundUpdate() {
      Update();
    }

    internal void AroundLateUpdate() {
      LateUpdate();
    }

    public virtual void Begin() { }
    public virtual void End() { }
    /// <summary>
    /// Receives the state being entered; the argument-free switch calls End() and then this, while
    /// the argument-taking switch calls only this one.
    /// </summary>
    public virtual void End(StateKind nextState) { }
    public virtual void Update() { }
    public virtual void LateUpdate() { }

  }

  public interface IBaseState<S> {
    void Begin(S arg);
  }

  /// <summary>
  /// Fires with old and new state; for the default state set in AddState the old value is null.
  /// </summary>
  public event Action<StateKind, StateKind> OnStateWillTransition;
  public event Action<StateKind> OnStateChange;

  /// <summary>
  /// Runs once from the first Awake; AddState calls belong here, and a default state chosen here is
  /// begun afterwards.
  /// </summary>
  protected abstract void OnInit();

  public StateKind CurrentState { get; private set; }
  /// <summary>
  /// Throws NullReferenceException while no state is current.
  /// </summary>
  public byte CurrentStateID { get { return CurrentState.ID; } }

  private byte _nextStateCode;

  protected bool Noisy;

  private Dictionary<Type, StateKind> _stateLookup = new Dictionary<Type, StateKind>();
  private Dictionary<byte, StateKind> _stateIdLookup = new Dictionary<byte, StateKind>();

  private string _name = typeof(StateMKind).Name;
  private string _updateName = "<uninitialized>";

  /// <summary>
  /// Counts each switch that got past the same-state check; nothing here resets it.
  /// </summary>
  internal uint StateChangeCount { get; private set; }

  /// <summary>
  /// Guards Awake so OnInit and the default Begin run at most once per component.
  /// </summary>
  private bool _hasInitialized;
  /// <summary>
  /// Copied from the default state's AddState call; when set, Awake leaves the default state
  /// un-begun.
  /// </summary>
  private bool _suppressBeginOnAwake;

  protected virtual void Awake() {
    _updateName = _name + ".Update";
    if (!_hasInitialized) {
      OnInit();
      // A default State<X> would throw from its sealed Begin here, so such a state needs
      // suppressBeginOnAwake or an explicit switch.
      if (CurrentState != null && !_suppressBeginOnAwake) {
        CurrentState.Begin();
      }
      _hasInitialized = true;
    }
  }

  protected void Update() {
    // OnUpdate still runs when there is no current state.
    CurrentState?.AroundUpdate();
    OnUpdate();
  }

  protected void LateUpdate() {
    CurrentState?.AroundLateUpdate();
  }

  protected virtual void OnUpdate() {
  }

  /// <summary>
  /// Hook that runs after OnStateWillTransition and before OnStateChange in both switch paths.
  /// </summary>
  internal virtual void DuringChangeInternal(StateKind fromState, StateKind toState) {
  }

  protected void AddState<T>(byte stateCode, bool defaultState = false, bool suppressBeginOnAwake = false) where T : StateKind, new() {
    var type = typeof(T);
    if (_stateLookup.ContainsKey(type)) {
      throw new System.Exception("Already contains this state: " + type.FullName);
    }
    if (_stateIdLookup.ContainsKey(stateCode)) {
      throw new System.Exception("The state" + type.FullName + "already uses a state with the code " + stateCode.ToString());
    }
    var state = new T();
    state.Init(this, stateCode);

    // Example: after codes 0 and 1, _nextStateCode is 2; adding code 10 sets it to 11. Code 255
    // gives 256, which Convert.ToByte rejects with OverflowException after Init but before the
    // state is stored.
    _nextStateCode = System.Convert.ToByte(Mathf.Max(_nextStateCode, stateCode) + 1);
    _stateLookup.Add(type, state);
    _stateIdLookup.Add(state.ID, state);

    // A second default throws; the events fire now, during OnInit, while Begin waits for Awake.
    if (defaultState) {
      if (CurrentState == null) {
        CurrentState = state;
        _suppressBeginOnAwake = suppressBeginOnAwake;
        if (Noisy || StateMOptions.MakeAllNoisy) {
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

  protected void AddState<T>(bool defaultState = false, bool suppressBeginOnAwake = false) where T : StateKind, new() {
    AddState<T>(_nextStateCode, defaultState, suppressBeginOnAwake);
  }

  protected void SwitchState<T>(T toState) where T : BaseState, StateKind {
    // Reference comparison: switching to the current state does nothing and leaves
    // StateChangeCount unchanged.
    if (CurrentState == toState) { return; }

    StateChangeCount++;

    var fromState = CurrentState;
    if (Noisy || StateMOptions.MakeAllNoisy) {
      Debug.Log("STATEM(" + GetType().FullName + "): Switching from " + fromState.Name + " to " + toState.Name);
    }
    if (fromState == null) { CurrentState = toState; }
    else if (fromState != toState) {
      // Both End overloads run on the old state, first without and then with the next state.
      fromState.End();
      fromState.End(toState);
      CurrentState = toState;
    }

    // Begin runs before the events here, so listeners see a state that has already begun; the
    // argument-taking overload below orders these the other way.
    CurrentState.Begin();
    OnStateWillTransition?.Invoke(fromState, toState);

    DuringChangeInternal(fromState, toState);

    OnStateChange?.Invoke(toState);
  }

  protected void SwitchState<T, Y>(T toState, Y arg) where T : IBaseState<Y>, StateKind {
    if (CurrentState == toState) { return; }

    StateChangeCount++;

    var fromState = CurrentState;
    if (Noisy) {
      Debug.Log("STATEM(" + GetType().FullName + "): Switching from " + fromState.Name + " to " + toState.Name);
    }
    if (fromState == null) { CurrentState = toState; }
    else if (fromState != toState) {
      fromState.End(toState);
      CurrentState = toState;
    }
    OnStateWillTransition?.Invoke(fromState, toState);

    DuringChangeInternal(fromState, toState);

    OnStateChange?.Invoke(toState);
    // Begin(arg) runs last, after both events and DuringChangeInternal.
    toState.Begin(arg);
  }

  /// <summary>
  /// Returns false with no callbacks when the id is already current; an unknown id throws.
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
  /// The same-state test is by exact type before any lookup; the cast succeeds because the lookup
  /// key is typeof(T).
  /// </summary>
  protected bool SwitchState<T, Y>(Y arg) where T : IBaseState<Y>, StateKind {
    var type = typeof(T);
    if (CurrentState != null && CurrentState.Type == type) { return false; }
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    SwitchState((T)state, arg);
    return true;
  }

  protected bool SwitchState<T>() where T : StateKind {
    var type = typeof(T);
    if (CurrentState != null && CurrentState.Type == type) { return false; }
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    SwitchState(state);
    return true;
  }

  /// <summary>
  /// These delegate to the current state's exact-type tests and throw while no state is current.
  /// </summary>
  public bool CurrentStateIs<T>() {
    return CurrentState.Is<T>();
  }

  public bool CurrentStateIsOneOf<T>() {
    return CurrentState.IsOneOf<T>();
  }

  public bool CurrentStateIsOneOf<T, U>() {
    return CurrentState.IsOneOf<T, U>();
  }

  public bool CurrentStateIsOneOf<T, U, V>() {
    return CurrentState.IsOneOf<T, U, V>();
  }

  public bool CurrentStateIsOneOf<T, U, V, W>() {
    return CurrentState.IsOneOf<T, U, V, W>();
  }

  public byte StateID<T>() {
    var type = typeof(T);
    if (!_stateLookup.TryGetValue(type, out var state)) {
      throw new System.Exception("StateMachine does not contain this state");
    }
    return state.ID;
  }

  /// <summary>
  /// Forwards to the current state, so the same message type may be handled, ignored or rejected
  /// depending on the state.
  /// </summary>
  public void Msg<V>(V msg) where V : Message {
    CurrentState.Msg(msg);
  }

  public void Msg<V>() where V : Message, new() {
    CurrentState.Msg(new V());
  }

}

/// <summary>
/// Closes the generic over itself with a concrete State class, which can serve directly as a state
/// with no custom behaviour.
/// </summary>
public abstract class StateMBehaviour : StateMBehaviour<StateMBehaviour, StateMBehaviour.State> {

  public class State : BaseState { }

  public abstract class State<X> : State, IBaseState<X> {

    public abstract void Begin(X arg);

    /// <summary>
    /// Sealed so entering a State&lt;X&gt; without its argument throws.
    /// </summary>
    public sealed override void Begin() {
      throw new Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
    }
  }
}

/// <summary>
/// Lets a machine subclass name itself as StateMKind, giving states a Parent typed as that
/// subclass.
/// </summary>
public abstract class StateMBehaviour<StateMKind> : StateMBehaviour<StateMKind, StateMBehaviour<StateMKind>.State>
  where StateMKind : StateMBehaviour<StateMKind, StateMBehaviour<StateMKind>.State> {

  public class State : BaseState { }

  public abstract class State<X> : State, IBaseState<X> {

    public abstract void Begin(X arg);

    public sealed override void Begin() {
      throw new Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
    }
  }
}

/*
 * Turns a state-machine MonoBehaviour into one singleton per concrete type. Setup stores the
 * component in a static field and only then runs the base Awake, because Unity's own Awake is
 * sealed to do nothing; Init and DeInit then forward to the subclass hooks and throw if Setup has
 * not stored an instance. Transitions reported by the base machine through DuringChangeInternal
 * are rebroadcast on static events, which ClearInstance drops along with the instance. Two derived
 * classes fix the state type to a nested State with helpers that reach the parent, plus State<X>
 * for states that need an argument.
 */
using System;
using Bounce.Singletons;
using UnityEngine;

public abstract class SingletonStateMBehaviour<StateMKind, StateKind> : StateMBehaviour<StateMKind, StateKind>,
    ISimpleSingletonBehaviour
    where StateMKind : SingletonStateMBehaviour<StateMKind, StateKind>
    where StateKind : StateMBehaviour<StateMKind, StateKind>.BaseState
{
    /// <summary>
    /// Static fields are per closed generic type, so each StateMKind keeps its own instance and
    /// events.
    /// </summary>
    private static StateMKind _instance;

    public static bool HasInstance => _instance != null;

    /// <summary>
    /// Access singleton instance through this propriety.
    /// </summary>
    public static StateMKind Instance
    {
        get
        {
            if (_instance == null)
            {
                throw new Exception("No object exists with the SingletonStateMBehaviour " + typeof(StateMKind).FullName);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Unity's == treats a destroyed object as null, so this returns a true null that is safe for
    /// ?. and ??.
    /// </summary>
    public static StateMKind InstanceOrNull => _instance != null ? _instance : null;

    public static event Action<StateKind, StateKind> OnStateWillTransition;
    public static event Action<StateKind> OnStateChange;

    /// <summary>
    /// Sealed empty so Unity's Awake call does not start the base machine; that work waits for
    /// Setup.
    /// </summary>
    protected sealed override void Awake() { }

    protected sealed override void OnInit()
    {
        OnSetupInternals();
    }

    void ISimpleSingletonBehaviour.SetInstance() => Setup();

    public void Setup()
    {
        // Once an instance is stored, later Setup calls do nothing, so base.Awake runs once per
        // stored instance.
        if (_instance == null)
        {
            // Finds the StateMKind component on this object and throws if there is none.
            _instance = transform.GetComponent<StateMKind>();

            if (_instance == null)
            {
                throw new Exception("Setup has not succeeded on " + typeof(StateMKind).FullName);
            }

            base.Awake();
        }
    }

    /// <summary>
    /// Needs Setup to have run first, otherwise it throws before reaching OnInstanceSetup.
    /// </summary>
    public void Init()
    {
        if (_instance == null)
        {
            throw new Exception("Setup has not succeeded on " + typeof(StateMKind).FullName);
        }

        OnInstanceSetup();
    }

    public void DeInit()
    {
        if (_instance == null)
        {
            throw new Exception("Singleton isnt initialized " + typeof(StateMKind).FullName);
        }

        OnInstanceDestroy();
    }

    public void ClearInstance()
    {
        // Clears the static event subscribers so they do not carry over to the next
        // instance.
        _instance = null;
        OnStateChange = null;
        OnStateWillTransition = null;
    }

    internal override void DuringChangeInternal(StateKind oldState, StateKind newState)
    {
        // Will-transition listeners get both states before change listeners get the new one;
        // either event may have no listeners.
        OnStateWillTransition?.Invoke(oldState, newState);
        OnStateChange?.Invoke(newState);
    }

    private void LogImpl(string message)
    {
        // Noisy comes from the base machine; with it false nothing is printed.
        if (Noisy)
        {
            Debug.Log(message);
        }
    }

    protected static void Log(string message)
    {
        // Does nothing while no instance is stored.
        _instance?.LogImpl(message);
    }

    protected virtual void OnSetupInternals() { }
    protected virtual void OnInstanceSetup() { }
    protected virtual void OnInstanceDestroy() { }

    #region Interface for ISimpleSingleton
    /// <summary>
    /// These explicit members forward to the MonoBehaviour's own methods so the singleton can be
    /// driven through ISimpleSingletonBehaviour.
    /// </summary>
    bool ISimpleSingletonBehaviour.useGUILayout
    {
        get => useGUILayout;
        set => useGUILayout = value;
    }

    void ISimpleSingletonBehaviour.CancelInvoke(string methodName) => CancelInvoke(methodName);

    void ISimpleSingletonBehaviour.CancelInvoke() => CancelInvoke();

    void ISimpleSingletonBehaviour.Invoke(string methodName, float time) => Invoke(methodName, time);

    void ISimpleSingletonBehaviour.InvokeRepeating(string methodName, float time, float repeatRate) =>
        InvokeRepeating(methodName, time, repeatRate);

    bool ISimpleSingletonBehaviour.IsInvoking(string methodName) => IsInvoking(methodName);

    bool ISimpleSingletonBehaviour.IsInvoking() => IsInvoking();

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(string methodName) => StartCoroutine(methodName);

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(System.Collections.IEnumerator routine) =>
        StartCoroutine(routine);

    Coroutine ISimpleSingletonBehaviour.StartCoroutine(string methodName, object value) =>
        StartCoroutine(methodName, value);

    void ISimpleSingletonBehaviour.StopAllCoroutines() => StopAllCoroutines();

    void ISimpleSingletonBehaviour.StopCoroutine(System.Collections.IEnumerator routine) => StopCoroutine(routine);

    void ISimpleSingletonBehaviour.StopCoroutine(Coroutine routine) => StopCoroutine(routine);

    void ISimpleSingletonBehaviour.StopCoroutine(string methodName) => StopCoroutine(methodName);

    #endregion

}

/// <summary>
/// Non-generic variant that names itself as the machine type and uses its nested State as the state
/// type.
/// </summary>
public abstract class SingletonStateMBehaviour : SingletonStateMBehaviour<SingletonStateMBehaviour, SingletonStateMBehaviour.State>
{
    public class State : StateMBehaviour<SingletonStateMBehaviour, State>.BaseState
    {
        protected void StartCoroutine(System.Collections.IEnumerator c)
        {
            // The coroutine runs on the parent component, so it stops when that component is
            // disabled or destroyed.
            Parent.StartCoroutine(c);
        }
    }

    /// <summary>
    /// States that need an argument implement Begin(X); the parameterless Begin is sealed to throw,
    /// so switching without an argument fails with the expected type named.
    /// </summary>
    public abstract class State<X> : State, IBaseState<X>
    {
        public abstract void Begin(X arg);

        public sealed override void Begin()
        {
            throw new System.Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
        }
    }
}

/// <summary>
/// Generic variant for concrete subclasses, whose nested State can read the parent's current state
/// and change count.
/// </summary>
public abstract class SingletonStateMBehaviour<StateMKind> : SingletonStateMBehaviour<StateMKind, SingletonStateMBehaviour<StateMKind>.State> where StateMKind : SingletonStateMBehaviour<StateMKind, SingletonStateMBehaviour<StateMKind>.State>
{
    public class State : StateMBehaviour<StateMKind, State>.BaseState
    {
        protected State CurrentState => Parent.CurrentState;

        protected uint StateChangeCount => Parent.StateChangeCount;

        protected Coroutine StartCoroutine(System.Collections.IEnumerator c)
        {
            // Returning the Coroutine lets a state stop it later with StopCoroutine(Coroutine).
            return Parent.StartCoroutine(c);
        }

        protected void StopCoroutine(System.Collections.IEnumerator c)
        {
            Parent.StopCoroutine(c);
        }

        protected void StopCoroutine(Coroutine c)
        {
            Parent.StopCoroutine(c);
        }
    }

    public abstract class State<X> : State, IBaseState<X>
    {
        public abstract void Begin(X arg);

        /// <summary>
        /// Same guard as the non-generic State&lt;X&gt;: a missing argument throws instead of
        /// starting the state.
        /// </summary>
        public sealed override void Begin()
        {
            throw new System.Exception("Switch state called on" + GetType().FullName + " without passing the required argument of type " + typeof(X).FullName);
        }
    }
}

/*
 * Maps enum keys to states and forwards Update and Msg to the current state. The current key
 * starts at default(TEnum), the enum value 0. AddState binds that state once it is added, and
 * SwitchState calls End on the old state and Begin on the new one. SimpleMessage is the self-typed
 * base that Msg<V> accepts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class SimpleMessage<T> where T : SimpleMessage<T>
{
    protected SimpleMessage() { }

}

public class SimpleStateMachine<T,TEnum> where T : SimpleState where TEnum:struct
{
	public TEnum CurrentState => _currentStateName;
    /// <summary>
    /// Throws KeyNotFoundException if no state was added under the current key.
    /// </summary>
    public T GetState()
    {
        return _stateLookup[_currentStateName];
    }
    public T GetAccessSpecificState(TEnum t)
    {
        return _stateLookup[t];
    }
    private Dictionary<TEnum, T> _stateLookup = new Dictionary<TEnum, T>();
    
    private T _currentState;
    private TEnum _currentStateName;
    private bool _started;
    public void AddState(TEnum stateEnum, T simpleState)
    {
        if (_stateLookup.ContainsKey(stateEnum))
        {
            Debug.LogError($"Already contains this state: {simpleState.Name}");
            return;
        }

        _stateLookup.Add(stateEnum, simpleState);
        // Binds only when the added key equals the current key. With an enum of Idle = 0 and Run,
        // adding Run first leaves no current state until Idle is added.
        if (_currentState == null)
            if (_stateLookup.TryGetValue(_currentStateName, out var state))
                _currentState = state;
    }
    
    public void SwitchState(TEnum toState)
    {
        if (!_stateLookup.ContainsKey(toState))
        {
            Debug.LogError("StateMachine does not contain this state");
            return;
        }

        // AddState binds the current state without Begin, so a first switch to it begins it; a
        // first switch to another state switches as below.
        if (!_started)
        {
            _started = true;
            if (EqualityComparer<TEnum>.Default.Equals(_currentStateName, toState))
            {
                _currentState = _stateLookup[_currentStateName];
                _currentState.Begin();
                return;
            }
        }

        // A first switch to a different state also lands here and calls End on the current state,
        // so the default-key state must be added before it.
        var isStateChange = !EqualityComparer<TEnum>.Default.Equals(_currentStateName, toState);
        if (isStateChange)
        {
            _currentState.End();
            // Switching to the key already current does nothing: Begin and End are not repeated.
            _currentStateName = toState;
            _currentState = _stateLookup[_currentStateName];
            _currentState.Begin();
        }
    }

    public void Msg<V>(V msg) where V: SimpleMessage<V>
    {
        // Requires a bound current state, as Update does.
        _currentState.Msg<V>(msg);
    }

    public void Update()
    {
        _currentState.Update();
    }
}

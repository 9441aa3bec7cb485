/*
 * Named state holding one handler per message type. Listen registers an Action<T>, and Msg
 * dispatches a message to it, throwing when none is registered. Begin, Update and End are empty
 * hooks for subclasses, and the generic variant also keeps an owner component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SimpleState<TOwner> : SimpleState where TOwner : Component
{
    protected TOwner _owner;

    public SimpleState(string name, TOwner owner) : base(name)
    {
        _owner = owner;
    }
}

public class SimpleState
{
    private string                                _name;
    public  string                                Name => _name;
    /// <summary>
    /// Each value is the Action&lt;T&gt; registered under typeof(T), stored as object; the cast in
    /// Msg relies on Listen pairing them this way.
    /// </summary>
    private Dictionary<Type, object>              _handlers = new Dictionary<Type, object>();

    public SimpleState(string name) { _name = name; }

    public void Listen<T>(Action<T> handler) where T : SimpleMessage<T>
    {
        // A second registration for the same message type throws rather than replacing the first.
        if (_handlers.ContainsKey(typeof(T)))
        {
            throw new Exception("handler has already been defined for " + typeof(T).FullName);
        }

        _handlers[typeof(T)] = handler;
    }

    public void Msg<T>(T msg) where T : SimpleMessage<T>
    {
        if (_handlers.TryGetValue(typeof(T), out object handlerObject))
        {
            var handler = (Action<T>)handlerObject;
            handler(msg);
            return;
        }

        throw new Exception("No handler found for " + typeof(T).FullName + " message");
    }

    public virtual void Begin() { }
    public virtual void Update() { }
    public virtual void End() { }
}

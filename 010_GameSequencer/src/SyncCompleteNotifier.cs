/*
 * Runs a callback once every handle taken from a notifier has signalled: each TakeHandle adds a
 * fresh key, each signal removes its key, and the removal that empties the list invokes the
 * callback.
 */
using System;
using System.Collections.Generic;
using Bounce.Unmanaged;
using Unity.Collections;

// A SyncCompleteNotifier can be passed to [..] ForceX_X

public class SyncCompleteNotifier
{
    private readonly Action _callback;
    private readonly List<NGuid> _keys = new(2); // Already complete tasks are removed from the list

    public SyncCompleteNotifier(Action callback)
    {
        _callback = callback;
    }

    public Handle TakeHandle()
    {
        var key = new NGuid(Guid.NewGuid());
        _keys.Add(key);
        return new Handle(this, key);
    }

    private void SignalCompletion(NGuid key)
    {
        // Signals arriving while no keys are held are ignored, so they cannot run the callback.
        if (_keys.Count == 0) return;
        _keys.RemoveSwapBack(key);
        if (_keys.Count == 0) _callback();
    }

    public readonly struct Handle
    {
        private readonly SyncCompleteNotifier _notifier;
        private readonly NGuid _key;
        public bool IsCreated => _notifier != null;

        public Handle(SyncCompleteNotifier notifier, NGuid key)
        {
            _notifier = notifier;
            _key = key;
        }

        public void SignalCompletion()
        {
            // A default handle has no notifier, so signalling it does nothing.
            _notifier?.SignalCompletion(_key);
        }
    }
}

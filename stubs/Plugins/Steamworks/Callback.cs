// Stand-in for Steamworks.Callback<T> (Steamworks.NET): a handler registered for one callback type, called by
// SteamAPI.RunCallbacks while the Callback object is alive (a dropped one stops receiving once collected).
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<WeakReference<Callback<T>>> s_Registered = new List<WeakReference<Callback<T>>>();

        readonly DispatchDelegate m_Func;

        Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (s_Registered) s_Registered.Add(new WeakReference<Callback<T>>(callback));
            return callback;
        }

        internal static void Dispatch(T result)
        {
            var alive = new List<Callback<T>>();
            lock (s_Registered)
            {
                s_Registered.RemoveAll(r => !r.TryGetTarget(out _));
                foreach (WeakReference<Callback<T>> reference in s_Registered)
                    if (reference.TryGetTarget(out Callback<T> callback)) alive.Add(callback);
            }
            foreach (Callback<T> callback in alive) callback.m_Func(result);
        }
    }
}

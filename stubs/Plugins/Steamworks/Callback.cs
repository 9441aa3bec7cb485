// Stand-in for Steamworks.Callback<T> (Steamworks.NET): a handler registered for one callback type, called by SteamAPI.RunCallbacks.
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> s_Registered = new List<Callback<T>>();

        readonly DispatchDelegate m_Func;

        Callback(DispatchDelegate func)
        {
            m_Func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (s_Registered) s_Registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T result)
        {
            Callback<T>[] registered;
            lock (s_Registered) registered = s_Registered.ToArray();
            foreach (Callback<T> callback in registered) callback.m_Func(result);
        }
    }
}

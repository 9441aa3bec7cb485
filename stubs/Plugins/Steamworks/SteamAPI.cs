// Stand-in for Steamworks.SteamAPI (Steamworks.NET): the local Steam client. Init signs in the local user (see SteamUser);
// RunCallbacks delivers the queued callback results to the registered Callback<T>s.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        static readonly object s_Lock = new object();
        static List<Action> s_Pending = new List<Action>();

        internal static bool Initialized { get; private set; }

        /// <summary>The game is already run as the local client expects, so no restart is needed.</summary>
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID) => false;

        public static bool Init()
        {
            Initialized = true;
            return true;
        }

        public static void Shutdown()
        {
            Initialized = false;
            lock (s_Lock) s_Pending.Clear();
        }

        public static void RunCallbacks()
        {
            List<Action> due;
            lock (s_Lock)
            {
                due = s_Pending;
                s_Pending = new List<Action>();
            }
            foreach (Action callback in due) callback();
        }

        internal static void Post<T>(T result)
        {
            lock (s_Lock) s_Pending.Add(() => Callback<T>.Dispatch(result));
        }
    }
}

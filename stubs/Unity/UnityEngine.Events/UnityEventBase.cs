// Stand-in for UnityEventBase (engine core): base of the UnityEvents; a serialized one is never null (BlankObjects gives each a new event).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> m_Calls = new List<Delegate>();

        internal void Add(Delegate call) => m_Calls.Add(call);

        internal void Remove(Delegate call) => m_Calls.Remove(call);

        public void RemoveAllListeners() => m_Calls.Clear();

        /// <summary>The listeners at the time of the call, so a listener may add or remove others.</summary>
        internal Delegate[] Calls => m_Calls.ToArray();
    }
}

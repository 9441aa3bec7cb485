// Stand-in for UnityEvent (engine core): real; Invoke calls the persistent listeners, then the runtime ones in the order they were added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);

        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Calls(typeof(UnityAction)))
                call();
        }
    }
}

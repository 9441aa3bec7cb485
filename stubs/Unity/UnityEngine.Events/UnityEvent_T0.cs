// Stand-in for UnityEvent<T0> (engine core): real; Invoke calls the persistent listeners, then the runtime ones in the order they were added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);

        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls(typeof(UnityAction<T0>)))
                call(arg0);
        }
    }
}

// Stand-in for UnityEvent<T0, T1> (engine core): real; Invoke calls the persistent listeners, then the runtime ones in the order they were added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Calls(typeof(UnityAction<T0, T1>)))
                call(arg0, arg1);
        }
    }
}

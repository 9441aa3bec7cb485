// Stand-in for UnityEvent<T0, T1, T2> (engine core): real; Invoke calls the persistent listeners, then the runtime ones in the order they were added.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => Add(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => Remove(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (UnityAction<T0, T1, T2> call in Calls(typeof(UnityAction<T0, T1, T2>)))
                call(arg0, arg1, arg2);
        }
    }
}

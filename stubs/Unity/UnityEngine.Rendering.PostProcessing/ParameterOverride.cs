// Stand-in for ParameterOverride<T> (post-processing package): an effect parameter, kept with whether it overrides.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }
}

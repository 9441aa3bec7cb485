// Stand-in for UnityEngine.RuntimeInitializeLoadType (engine core): when a [RuntimeInitializeOnLoadMethod] method runs.
using System;

namespace UnityEngine
{
    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }
}

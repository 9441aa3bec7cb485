/// <summary>
/// Runs the PicoHash MD5 setup after assemblies load in a player and on every editor load.
/// </summary>
internal static class PicoHashInitializer
{
    [UnityEngine.RuntimeInitializeOnLoadMethodAttribute(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
#if UNITY_EDITOR
    [UnityEditor.InitializeOnLoadMethodAttribute]
#endif
    static void Initialize() => PicoHash.MD5.m.Initialize();
}

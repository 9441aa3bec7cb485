/// <summary>
/// Runs the PicoHash MD5 setup after assemblies load in a player and on every editor load.
/// </summary>
internal static class PicoHashInitializer
{
    [UnityEngine.RuntimeInitializeOnLoadMethodAttribute(UnityEngine.RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    [UnityEditor.InitializeOnLoadMethodAttribute]
    static void Initialize() => PicoHash.MD5.m.Initialize();
}

/// <summary>
/// Holds compile-time boolean constants named after Unity's scripting define symbols, set here for
/// a 64-bit Windows editor and standalone build on Mono with the .NET Standard 2.0 and 2.1
/// profiles, assertions on and development build off. Because they are const, ordinary C# code can
/// test them in if statements, and the compiler then treats the untaken branch as unreachable.
/// Unlike #if, that branch must still compile, so code on both sides has to build against this
/// configuration.
/// </summary>
public static class UnityConditionals
{
    public const bool UNITY_EDITOR                  = true;
    public const bool UNITY_EDITOR_WIN              = true;
    public const bool UNITY_EDITOR_OSX              = false;
    public const bool UNITY_EDITOR_LINUX            = false;
    public const bool UNITY_STANDALONE_OSX          = false;
    public const bool UNITY_STANDALONE_WIN          = true;
    public const bool UNITY_STANDALONE_LINUX        = false;
    public const bool UNITY_STANDALONE              = true;
    public const bool UNITY_WII                     = false;
    public const bool UNITY_IOS                     = false;
    public const bool UNITY_IPHONE                  = false;
    public const bool UNITY_ANDROID                 = false;
    public const bool UNITY_LUMIN                   = false;
    public const bool UNITY_TIZEN                   = false;
    public const bool UNITY_TVOS                    = false;
    public const bool UNITY_WSA                     = false;
    public const bool UNITY_WSA_10_0UNITY_WEBGL     = false;
    public const bool UNITY_FACEBOOKUNITY_ANALYTICS = false;
    public const bool UNITY_ASSERTIONS              = true;
    public const bool UNITY_64                      = true;
    public const bool CSHARP_7_3_OR_NEWER           = true;
    public const bool ENABLE_MONO                   = true;
    public const bool ENABLE_IL2CPP                 = false;
    public const bool NET_2_0NET_2_0_SUBSET         = false;
    public const bool NET_LEGACY                    = false;
    public const bool NET_4_6                       = false;
    public const bool NET_STANDARD_2_0              = true;
    public const bool NET_STANDARD_2_1              = true;
    public const bool NET_STANDARD                  = true;
    public const bool NETSTANDARD2_1                = true;
    public const bool NETSTANDARD                   = true;
    public const bool ENABLE_WINMD_SUPPORT          = false;
    public const bool ENABLE_INPUT_SYSTEM           = false;
    public const bool ENABLE_LEGACY_INPUT_MANAGERis = false;
    public const bool UNITY_SERVER                  = false;
    public const bool DEVELOPMENT_BUILD             = false;
}

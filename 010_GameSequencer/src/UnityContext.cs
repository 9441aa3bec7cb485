using UnityEngine;

/// <summary>
/// What the code runs in: IsPlaying is true in the player and in play mode, false when the
/// editor runs the code outside play mode.
/// </summary>
public static class UnityContext
{
    public static bool IsPlaying => Application.isPlaying;
}

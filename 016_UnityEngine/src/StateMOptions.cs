using UnityEngine;

/// <summary>
/// Static and mutable, so one change affects every reader for the session.
/// </summary>
public static class StateMOptions {
    /// <summary>
    /// Development Setting
    /// </summary>
    public static bool MakeAllNoisy = false;
}

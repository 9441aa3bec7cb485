// Stand-in for UnityEditor.EditorApplication (editor API): plain; keeps the play mode handlers, which fire only when the stand-in is told the play mode changes.
using System;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public static event Action<PlayModeStateChange> playModeStateChanged;

        /// <summary>
        /// Stand-in only: what the editor does when play mode changes, i.e. tells the handlers.
        /// </summary>
        internal static void ChangePlayModeState(PlayModeStateChange state)
        {
            playModeStateChanged?.Invoke(state);
        }
    }
}

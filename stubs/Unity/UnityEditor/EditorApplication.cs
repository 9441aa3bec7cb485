// Stand-in for UnityEditor.EditorApplication (editor API): plain; keeps the play mode handlers, which are told when play mode is left or entered through isPlaying.
using System;

namespace UnityEditor
{
    public static class EditorApplication
    {
        public static event Action<PlayModeStateChange> playModeStateChanged;

        /// <summary>
        /// Setting it leaves or enters play mode as the editor does: the handlers are told before and
        /// after Application.isPlaying changes.
        /// </summary>
        public static bool isPlaying
        {
            get => UnityEngine.Application.isPlaying;
            set
            {
                if (value == UnityEngine.Application.isPlaying)
                    return;
                ChangePlayModeState(value ? PlayModeStateChange.ExitingEditMode : PlayModeStateChange.ExitingPlayMode);
                UnityEngine.Application.s_IsPlaying = value;
                ChangePlayModeState(value ? PlayModeStateChange.EnteredPlayMode : PlayModeStateChange.EnteredEditMode);
            }
        }

        /// <summary>
        /// Stand-in only: what the editor does when play mode changes, i.e. tells the handlers.
        /// </summary>
        internal static void ChangePlayModeState(PlayModeStateChange state)
        {
            playModeStateChanged?.Invoke(state);
        }
    }
}

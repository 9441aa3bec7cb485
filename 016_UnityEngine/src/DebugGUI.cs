using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one-shot messages through IMGUI.
/// </summary>
public class DebugGUI : SingletonBehaviour<DebugGUI>
{
    private readonly Stack<string> _stringStack = new Stack<string>(); 

    public static void Log(string log)
    {
        Instance._stringStack.Push(log);
    }

    /// <summary>
    /// The stack is drained after Repaint, so each message is drawn once, newest first.
    /// </summary>
    private void OnGUI()
    {
        foreach (var message in _stringStack)
            GUILayout.TextArea(message);
        if (Event.current.type == EventType.Repaint)
            _stringStack.Clear();
    }
}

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
    /// Popping drains the stack, so each message is drawn once, newest first.
    /// </summary>
    private void OnGUI()
    {
        while (_stringStack.Count > 0)
            GUILayout.TextArea(_stringStack.Pop());
    }
}

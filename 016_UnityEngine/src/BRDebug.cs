/*
 * Debug helpers: one draws a rectangle's outline as scene-view lines, and the other keeps keyed
 * text that the singleton's OnGUI draws as labels on each GUI pass, in the order the keys were
 * first added.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BRDebug : SingletonBehaviour<BRDebug>
{
    private readonly DictionaryList<string, string> _debugDictionary = new DictionaryList<string, string>();

    /// <summary>
    /// Each corner is (x, y, 0) in the rect's own plane and is mapped through space, so passing a
    /// transform's localToWorldMatrix draws the rect on that object; the four edges last duration
    /// seconds.
    /// </summary>
    public static void LogRect(Rect rect, Color color, Matrix4x4 space, float duration = 2)
    {
        Debug.DrawLine(space.MultiplyPoint(new Vector3(rect.xMin, rect.yMin, 0)),
                       space.MultiplyPoint(new Vector3(rect.xMin, rect.yMax, 0)),
                       color,
                       duration);

        Debug.DrawLine(space.MultiplyPoint(new Vector3(rect.xMin, rect.yMax, 0)),
                       space.MultiplyPoint(new Vector3(rect.xMax, rect.yMax, 0)),
                       color,
                       duration);

        Debug.DrawLine(space.MultiplyPoint(new Vector3(rect.xMax, rect.yMax, 0)),
                       space.MultiplyPoint(new Vector3(rect.xMax, rect.yMin, 0)),
                       color,
                       duration);

        Debug.DrawLine(space.MultiplyPoint(new Vector3(rect.xMax, rect.yMin, 0)),
                       space.MultiplyPoint(new Vector3(rect.xMin, rect.yMin, 0)),
                       color,
                       duration);
    }


    /// <summary>
    /// A repeated key overwrites its text in place, so the key keeps its label position instead of
    /// adding a new label.
    /// </summary>
    public static void LogString(string key, string text)
    {
        if (Instance._debugDictionary.ContainsKey(key))
            Instance._debugDictionary[key] = text;
        else
            Instance._debugDictionary.Add(key, text);
    }

    private void OnGUI()
    {
        foreach (var textPage in _debugDictionary.List)
            GUILayout.Label(textPage);
    }
}

/*
 * An editor window whose Start and Update methods are both empty.
 */
using ModIO;
using UnityEditor;
using UnityEngine;

public class ModIoLogin : EditorWindow
{
    private void Start()
    {
    }

    private void Update()
    {
    }
}

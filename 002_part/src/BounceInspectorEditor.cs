/*
 * Generic inspector base that draws Unity's default inspector inside a help box under an "OTHER"
 * label. It also offers helpers for subclasses: hiding children in the hierarchy, blocking
 * scene-view selection and marking the inspected object dirty. Any GUI change during
 * OnInspectorGUI marks that object dirty.
 */
using System;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Base class for a possible general editor view, with some useful functions.
/// </summary>
/// <typeparam name="T">This helps access the target instance as the original type instead of an abstraction first</typeparam>
public partial class BounceInspectorEditor<T> : Editor where T : UnityEngine.Object
{
    private T _iObject;

    /// <summary>
    /// When a subclass returns false, the default inspector is always drawn, with no foldout.
    /// </summary>
    protected virtual bool UseFoldoutForOriginalEditor
    {
        get { return true; }
    }

    public override void OnInspectorGUI()
    {
        GUILayout.Space(10);
        EditorGUILayout.LabelField("OTHER", EditorStyles.centeredGreyMiniLabel);
        GUILayout.BeginVertical(EditorStyles.helpBox);
        if (UseFoldoutForOriginalEditor)
        {
            EditorGUI.indentLevel = 1;
            // The foldout state is a static field, so it is shared by every inspector of the same
            // T.
            _toggleOriginalInspector = EditorGUILayout.Foldout(_toggleOriginalInspector, "Show original");
            if (_toggleOriginalInspector)
            {
                base.OnInspectorGUI();
            }
        }
        else
        {
            base.OnInspectorGUI();
        }
        GUILayout.EndVertical();

        if (GUI.changed)
        {
            SetDirty();
        }
    }

    /// <summary>
    /// Only direct children are affected, and grandchildren keep their flags.
    /// </summary>
    protected void HideHierarchy(bool hide, Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            t.GetChild(i).hideFlags = hide ? HideFlags.HideInHierarchy : HideFlags.None;
        }
    }

    protected void DisableSceneSelection()
    {
        // Registering a passive control as the default control stops scene-view clicks from
        // selecting other objects while this editor handles the scene.
        HandleUtility.AddDefaultControl(GUIUtility.GetControlID(FocusType.Passive));
    }

    protected void SetDirty()
    {
        UnityEditor.EditorUtility.SetDirty(this.InspectedObject);
    }

    private static bool _toggleOriginalInspector = false;
}

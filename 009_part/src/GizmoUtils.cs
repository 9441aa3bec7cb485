/*
 * Resets each open scene view to a lit perspective 3D view with gizmos drawn and no grid, then
 * uses reflection on the editor's internal annotation utility. That turns off the icon of every
 * annotation, and the gizmo of each one whose script class is not on a short keep-list. If the
 * internal type or one of its methods is not found, that step is skipped.
 */
using UnityEditor;
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// Simple utility for setting up the Unity Editor UI.
/// Mostly just hides annoying gizmos and icons.
/// </summary>
public static class GizmoUtils
{
    public static void SetupEditorUi()
    {
        foreach (object o in SceneView.sceneViews)
        {
            if (o is SceneView sceneView)
            {
                // A fresh state object with every flag enabled replaces whatever effect toggles
                // the view had before.
                SceneView.SceneViewState state = new SceneView.SceneViewState();
                state.SetAllEnabled(true);
                sceneView.drawGizmos = true;
                sceneView.showGrid = false;
                sceneView.orthographic = false;
                sceneView.sceneLighting = true;
                sceneView.in2DMode = false;
                sceneView.sceneViewState = state;
            }
        }

        // Script classes whose gizmos are left as they are; they still lose their icons below.
        string[] scriptClasses =
        {
            "TargetGizmo",
            "ThumbnailCamTool",
            "TsAsset",
        };

        // The type is internal, so it is looked up by name in the assembly that holds Editor; a
        // null result leaves all annotation settings untouched.
        Type type = Assembly.GetAssembly(typeof(Editor)).GetType("UnityEditor.AnnotationUtility");
        if (type != null)
        {
            MethodInfo getAnnotations = type.GetMethod("GetAnnotations", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo setGizmoEnabled = type.GetMethod("SetGizmoEnabled", BindingFlags.Static | BindingFlags.NonPublic);
            MethodInfo setIconEnabled = type.GetMethod("SetIconEnabled", BindingFlags.Static | BindingFlags.NonPublic);
            IEnumerable annotations = getAnnotations?.Invoke(null, null) as IEnumerable;
            if (annotations != null)
            {
                foreach (object annotation in annotations)
                {
                    Type annotationType = annotation.GetType();
                    FieldInfo classIdField = annotationType.GetField("classID", BindingFlags.Public | BindingFlags.Instance);
                    FieldInfo scriptClassField = annotationType.GetField("scriptClass", BindingFlags.Public | BindingFlags.Instance);
                    if (classIdField != null && scriptClassField != null)
                    {
                        int classId = (int)classIdField.GetValue(annotation);
                        string scriptClass = (string)scriptClassField.GetValue(annotation);
                        if (Array.IndexOf(scriptClasses, scriptClass) == -1)
                        {
                            // Reflection Invoke throws unless these arguments match the internal
                            // method's parameter list in count and type.
                            setGizmoEnabled?.Invoke(null, new object[] { classId, scriptClass, 0, false });
                        }

                        setIconEnabled?.Invoke(null, new object[] { classId, scriptClass, 0 });
                    }
                }
            }
        }
    }
}

/*
 * An editor window that redraws the shared static Questionnaire on each GUI pass. It draws the
 * tags, runs it, and then fires a pending interaction callback once.
 */
using System;
using System.Linq.Expressions;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using UnityEditor;
using UnityEngine;

public class QuestionnaireTagWindow : EditorWindow
{
    public static TagQuestionnaire Questionnaire;
    public static EditorWindow Window;
    #region EditorWindow Functions

    private void OnGUI()
    {
        if (Questionnaire == null)
            return;
        Questionnaire.DrawTags();
        Questionnaire.Run(true);
        if (Questionnaire.ShouldRunCallback)
        {
            // The flag is cleared before the invoke, so each request runs the callback only once.
            Questionnaire.ShouldRunCallback = false;
            Questionnaire.InteractionCallback?.Invoke();
        }
    }

    #endregion


    #region Function

    #endregion
}

#if UNITY_EDITOR
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEditor;
using JalreLor;

[CustomEditor(typeof(TextParameters), true)]
class TextParametersEditor : Editor
{
    protected Dictionary<int, int> m_TextStyleIndexLookup = new Dictionary<int, int>();

    protected GUIContent[] m_StyleNames;

    protected List<TMP_Style> m_Styles = new List<TMP_Style>();

    protected int m_StyleSelectionIndex;

    protected SerializedProperty m_TextStyleHashCodeProp;

    private static readonly GUIContent k_StyleLabel = new GUIContent("Text Style", "The style from a style sheet to be applied to the text.");

    private static readonly GUIContent k_AutoSizeLabel = new GUIContent("Auto Size", "Auto sizes the text to fit the available space.");
    private static readonly GUIContent k_FontSizeLabel = new GUIContent("Font Size", "The size the text will be rendered at in points.");
    private static readonly GUIContent k_AutoSizeOptionsLabel = new GUIContent("Auto Size Options");
    private static readonly GUIContent k_MinLabel = new GUIContent("Min", "The minimum font size.");
    private static readonly GUIContent k_MaxLabel = new GUIContent("Max", "The maximum font size.");
    private static readonly GUIContent k_WdLabel = new GUIContent("WD%", "Compresses character width up to this value before reducing font size.");
    private static readonly GUIContent k_LineLabel = new GUIContent("Line", "Negative value only. Compresses line height down to this value before reducing font size.");
    private static readonly GUIContent k_FontStyleLabel = new GUIContent("Font Style", "Styles to apply to the text such as Bold or Italic.");
    private static readonly GUIContent k_BoldLabel = new GUIContent("B", "Bold");
    private static readonly GUIContent k_ItalicLabel = new GUIContent("I", "Italic");
    private static readonly GUIContent k_UnderlineLabel = new GUIContent("U", "Underline");
    private static readonly GUIContent k_StrikethroughLabel = new GUIContent("S", "Strikethrough");
    private static readonly GUIContent k_LowercaseLabel = new GUIContent("ab", "Lowercase");
    private static readonly GUIContent k_UppercaseLabel = new GUIContent("AB", "Uppercase");
    private static readonly GUIContent k_SmallcapsLabel = new GUIContent("SC", "Smallcaps");

    private static Dictionary<int, TMP_Style> k_AvailableStyles = new Dictionary<int, TMP_Style>();

    
    SerializedProperty m_FontStyleProp;
    SerializedProperty m_FontSizeProp;
    SerializedProperty m_FontSizeBaseProp;
    SerializedProperty m_AutoSizingProp;

    SerializedProperty m_FontSizeMinProp;
    SerializedProperty m_FontSizeMaxProp;

    SerializedProperty m_LineSpacingMaxProp;

    

    SerializedProperty m_CharWidthMaxAdjProp;

    private bool m_HavePropertiesChanged = false;
    private bool _autoApply;

    protected SerializedProperty m_StyleSheetAssetProp;
    SerializedProperty m_StyleListProp;
    private void OnEnable()
    {
        m_FontStyleProp = serializedObject.FindProperty("Default.m_fontStyle");
        m_FontSizeProp = serializedObject.FindProperty("Default.m_fontSize");
        m_FontSizeBaseProp = serializedObject.FindProperty("Default.m_fontSizeBase");
        m_AutoSizingProp = serializedObject.FindProperty("Default.m_enableAutoSizing");

        m_FontSizeMinProp = serializedObject.FindProperty("Default.m_fontSizeMin");
        m_FontSizeMaxProp = serializedObject.FindProperty("Default.m_fontSizeMax");

        m_LineSpacingMaxProp = serializedObject.FindProperty("Default.m_lineSpacingMax");

        m_CharWidthMaxAdjProp = serializedObject.FindProperty("Default.m_charWidthMaxAdj");

        m_StyleSheetAssetProp = serializedObject.FindProperty("Default.m_StyleSheet");

        m_StyleListProp = m_StyleSheetAssetProp.FindPropertyRelative("m_StyleList");
        
       
    }
    
    
    
    

    public override void OnInspectorGUI()
    {
        serializedObject.Update();
        if (m_StyleListProp is { isArray: true })
        {
            var arraySize = 0;
            var styleListStart = m_StyleListProp.Copy();
            m_StyleListProp.Next(true);
            m_StyleListProp.Next(true);
            arraySize = m_StyleListProp.intValue;

            m_StyleListProp.Next(true);

            
            var listEt = new List<int>(arraySize);

            var i = arraySize - 1;
            for (var pos = 0;
                 pos < arraySize;
                 pos++)
            {
                listEt.Add(m_StyleListProp.intValue);
                if (pos < i)
                    m_StyleListProp.Next(false);
            }
            
            for (var index = 0; index < listEt.Count; index++)
            {
                EditorGUILayout.LabelField(index + " = " + listEt[index]);
            }
            m_StyleListProp = styleListStart;
            
        }
        EditorGUILayout.Space();
        
        if (serializedObject.ApplyModifiedProperties() || m_HavePropertiesChanged)
        {
            m_HavePropertiesChanged = false;

            EditorUtility.SetDirty(target);

            if (_autoApply)
            {
                NotifyUiElements();
            }
        }
        _autoApply = EditorGUILayout.Toggle("Auto-update all UI Elements", _autoApply);
        if (GUILayout.Button("Update all UI Elements"))
        {
            NotifyUiElements();
        }
    }
    
    private void DrawTextStyle()
    {
        Rect controlRect = new Rect();
        
        if (m_StyleNames != null)
        {
            controlRect = EditorGUILayout.GetControlRect(false, 17);
            EditorGUI.BeginProperty(controlRect, k_StyleLabel, m_TextStyleHashCodeProp);
            m_TextStyleIndexLookup.TryGetValue(m_TextStyleHashCodeProp.intValue, out m_StyleSelectionIndex);
            EditorGUI.BeginChangeCheck();
            m_StyleSelectionIndex = EditorGUI.Popup(controlRect, k_StyleLabel, m_StyleSelectionIndex, m_StyleNames);
            if (EditorGUI.EndChangeCheck())
            {
                m_TextStyleHashCodeProp.intValue = m_Styles[m_StyleSelectionIndex].hashCode;
                m_HavePropertiesChanged = true;
            }
            EditorGUI.EndProperty();
        }
    }
    static void NotifyUiElements()
    {
        var sceneCount = UnityEngine.SceneManagement.SceneManager.sceneCount;
        for (var sceneIndex = 0; sceneIndex < sceneCount; sceneIndex++)
        {
            var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(sceneIndex);
            var roots = scene.GetRootGameObjects();
            var rootCount = roots.Length;
            for (int rootIndex = 0; rootIndex < rootCount; rootIndex++)
            {
                var go = roots[rootIndex];
                ApplyToAll(go.transform.GetComponentsInChildren<UiText>());
                ApplyToAll(go.transform.GetComponentsInChildren<SceneText>());
            }
        }
    }

    private void DrawFont()
    {
        EditorGUI.BeginChangeCheck();
        
        Rect controlRect;
        
        int bold;
        int italic;
        int underline;
        int lowercase;
        int uppercase;
        int smallcaps;
        int strikethrough;

        if (EditorGUIUtility.wideMode)
        {
            controlRect = EditorGUILayout.GetControlRect(true, EditorGUIUtility.singleLineHeight + 2);
            EditorGUI.BeginProperty(controlRect, k_FontStyleLabel, m_FontStyleProp);
            EditorGUI.PrefixLabel(controlRect, k_FontStyleLabel);

            var value = m_FontStyleProp.intValue;

            controlRect.x += EditorGUIUtility.labelWidth;
            controlRect.width -= EditorGUIUtility.labelWidth;
            controlRect.width = Mathf.Max(25, controlRect.width / 7f);

            bold = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Bold) == (int)FontStyles.Bold, k_BoldLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonLeft) ? (int)FontStyles.Bold : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            italic = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Italic) == (int)FontStyles.Italic, k_ItalicLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.Italic : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            underline = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Underline) == (int)FontStyles.Underline, k_UnderlineLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.Underline : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            strikethrough = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Strikethrough) == (int)FontStyles.Strikethrough, k_StrikethroughLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonRight) ? (int)FontStyles.Strikethrough : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;

            var selection = 0;
            
            EditorGUI.BeginChangeCheck();
            lowercase = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.LowerCase) == (int)FontStyles.LowerCase, k_LowercaseLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonLeft) ? (int)FontStyles.LowerCase : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && lowercase > 0)
            {
                selection = lowercase;
            }

            controlRect.x += controlRect.width;
            
            EditorGUI.BeginChangeCheck();
            uppercase = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.UpperCase) == (int)FontStyles.UpperCase, k_UppercaseLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.UpperCase : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && uppercase > 0)
            {
                selection = uppercase;
            }

            controlRect.x += controlRect.width;

            EditorGUI.BeginChangeCheck();
            smallcaps = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.SmallCaps) == (int)FontStyles.SmallCaps, k_SmallcapsLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonRight) ? (int)FontStyles.SmallCaps : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && smallcaps > 0)
            {
                selection = smallcaps;
            }

            if (selection > 0)
            {
                lowercase = selection == (int) FontStyles.LowerCase ? (int)FontStyles.LowerCase : 0;
                uppercase = selection == (int) FontStyles.UpperCase ? (int)FontStyles.UpperCase : 0;
                smallcaps = selection == (int) FontStyles.SmallCaps ? (int)FontStyles.SmallCaps : 0;
            }

            EditorGUI.EndProperty();
        }
        else
        {
            controlRect = EditorGUILayout.GetControlRect(true, EditorGUIUtility.singleLineHeight + 2);
            EditorGUI.BeginProperty(controlRect, k_FontStyleLabel, m_FontStyleProp);
            EditorGUI.PrefixLabel(controlRect, k_FontStyleLabel);

            var value = m_FontStyleProp.intValue;

            controlRect.x += EditorGUIUtility.labelWidth;
            controlRect.width -= EditorGUIUtility.labelWidth;
            controlRect.width = Mathf.Max(25, controlRect.width / 4f);

            bold = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Bold) == (int)FontStyles.Bold, k_BoldLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonLeft) ? (int)FontStyles.Bold : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            italic = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Italic) == (int)FontStyles.Italic, k_ItalicLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.Italic : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            underline = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Underline) == (int)FontStyles.Underline, k_UnderlineLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.Underline : (int)FontStyles.Normal;
            controlRect.x += controlRect.width;
            strikethrough = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.Strikethrough) == (int)FontStyles.Strikethrough, k_StrikethroughLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonRight) ? (int)FontStyles.Strikethrough : (int)FontStyles.Normal;

            controlRect = EditorGUILayout.GetControlRect(true, EditorGUIUtility.singleLineHeight + 2);
            controlRect.x += EditorGUIUtility.labelWidth;
            controlRect.width -= EditorGUIUtility.labelWidth;
            controlRect.width = Mathf.Max(25, controlRect.width / 4f);

            var selection = 0;

            EditorGUI.BeginChangeCheck();
            lowercase = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.LowerCase) == (int)FontStyles.LowerCase, k_LowercaseLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonLeft) ? (int)FontStyles.LowerCase : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && lowercase > 0)
            {
                selection = lowercase;
            }
            controlRect.x += controlRect.width;
            

            EditorGUI.BeginChangeCheck();
            uppercase = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.UpperCase) == (int)FontStyles.UpperCase, k_UppercaseLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonMid) ? (int)FontStyles.UpperCase : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && uppercase > 0)
            {
                selection = uppercase;
            }

            controlRect.x += controlRect.width;
            

            EditorGUI.BeginChangeCheck();
            smallcaps = TMPro.EditorUtilities.TMP_EditorUtility.EditorToggle(controlRect, (value & (int)FontStyles.SmallCaps) == (int)FontStyles.SmallCaps, k_SmallcapsLabel, TMPro.EditorUtilities.TMP_UIStyleManager.alignmentButtonRight) ? (int)FontStyles.SmallCaps : (int)FontStyles.Normal;
            if (EditorGUI.EndChangeCheck() && smallcaps > 0)
            {
                selection = smallcaps;
            }

            if (selection > 0)
            {
                lowercase = selection == (int) FontStyles.LowerCase ? (int)FontStyles.LowerCase : 0;
                uppercase = selection == (int) FontStyles.UpperCase ? (int)FontStyles.UpperCase : 0;
                smallcaps = selection == (int) FontStyles.SmallCaps ? (int)FontStyles.SmallCaps : 0;
            }

            EditorGUI.EndProperty();
        }
        if (EditorGUI.EndChangeCheck())
        {
            m_FontStyleProp.intValue = bold + italic + underline + lowercase + uppercase + smallcaps + strikethrough;

            m_HavePropertiesChanged = true;
        }

        EditorGUI.BeginChangeCheck();
        EditorGUI.BeginDisabledGroup(m_AutoSizingProp.boolValue);
        
        EditorGUILayout.PropertyField(m_FontSizeProp, k_FontSizeLabel, GUILayout.MaxWidth(EditorGUIUtility.labelWidth + 50));
        
        EditorGUI.EndDisabledGroup();
        if (EditorGUI.EndChangeCheck())
        {
            float pointSize = m_FontSizeProp.floatValue;
            pointSize = Mathf.Clamp(pointSize, 0, 32767);
            m_FontSizeProp.floatValue = pointSize;
            m_FontSizeBaseProp.floatValue = pointSize;
            m_HavePropertiesChanged = true;
        }

        

        EditorGUI.indentLevel++;

        EditorGUI.BeginChangeCheck();
        EditorGUILayout.PropertyField(m_AutoSizingProp, k_AutoSizeLabel);
        if (EditorGUI.EndChangeCheck())
        {
            if(!m_AutoSizingProp.boolValue)
                m_FontSizeProp.floatValue = m_FontSizeBaseProp.floatValue;
            m_HavePropertiesChanged = true;
        }

        if (m_AutoSizingProp.boolValue)
        {
            controlRect = EditorGUILayout.GetControlRect(true, EditorGUIUtility.singleLineHeight);
            EditorGUI.PrefixLabel(controlRect, k_AutoSizeOptionsLabel);

            var previousIndentLevel = EditorGUI.indentLevel;
            EditorGUI.indentLevel = 0;
            controlRect.width = (controlRect.width - EditorGUIUtility.labelWidth)/ 4f;
            controlRect.x += EditorGUIUtility.labelWidth;

            EditorGUIUtility.labelWidth = 24;
            EditorGUI.BeginChangeCheck();
            EditorGUI.PropertyField(controlRect, m_FontSizeMinProp, k_MinLabel);
            if (EditorGUI.EndChangeCheck())
            {
                var fontSizeMin = m_FontSizeMinProp.floatValue;
                fontSizeMin = Mathf.Max(0, fontSizeMin);
                m_FontSizeMinProp.floatValue = Mathf.Min(fontSizeMin, m_FontSizeMaxProp.floatValue);
                m_HavePropertiesChanged = true;
            }
            controlRect.x += controlRect.width;

            EditorGUIUtility.labelWidth = 27;
            EditorGUI.BeginChangeCheck();
            EditorGUI.PropertyField(controlRect, m_FontSizeMaxProp, k_MaxLabel);
            if (EditorGUI.EndChangeCheck())
            {
                var fontSizeMax = Mathf.Clamp(m_FontSizeMaxProp.floatValue, 0, 32767);
                m_FontSizeMaxProp.floatValue = Mathf.Max(m_FontSizeMinProp.floatValue, fontSizeMax);
                m_HavePropertiesChanged = true;
            }
            controlRect.x += controlRect.width;

            EditorGUI.BeginChangeCheck();
            EditorGUIUtility.labelWidth = 36;
            EditorGUI.PropertyField(controlRect, m_CharWidthMaxAdjProp, k_WdLabel);
            controlRect.x += controlRect.width;

            EditorGUIUtility.labelWidth = 28;
            EditorGUI.PropertyField(controlRect, m_LineSpacingMaxProp, k_LineLabel);
            EditorGUIUtility.labelWidth = 0;

            if (EditorGUI.EndChangeCheck())
            {
                m_CharWidthMaxAdjProp.floatValue = Mathf.Clamp(m_CharWidthMaxAdjProp.floatValue, 0, 50);
                m_LineSpacingMaxProp.floatValue = Mathf.Min(0, m_LineSpacingMaxProp.floatValue);
                m_HavePropertiesChanged = true;
            }

            EditorGUI.indentLevel = previousIndentLevel;
        }

        EditorGUI.indentLevel--;
        EditorGUILayout.Space();
    }

    internal static void ApplyToAll<T>(T[] things) where T : TMP_Text, ILocalizedText<T>
    {
        for (int i = 0, n = things.Length; i < n; ++i)
        {
            T thing = things[i];
            thing.ApplyParams();
        }
    }
}
#endif

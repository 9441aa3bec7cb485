/*
 * Draws the editor's shared widgets with immediate-mode GUILayout calls, styling them from one
 * GUISkin that is loaded from Resources on first use and cached in a static field. Most input
 * helpers open a horizontal group, draw a fixed-width label and a control, close the group and
 * return the control's new value. Callers must store that value each frame or the edit is lost.
 * The string and GUIContent overloads pass through to Impl methods that differ only in label
 * width. Dropdowns report a choice through a GenericMenu callback instead of a return value.
 */
using UnityEditor;
using UnityEngine;

public static class ToolkitStyles
{
    /// <summary>
    /// Cached skin, filled by the skin getter on first access and reused after that.
    /// </summary>
    static GUISkin _skin;

    public static GUISkin skin
    {
        get
        {
            // Unity's null check is also true for a destroyed asset, so the skin reloads after an
            // unload. If the asset is missing, Load and the as cast yield null, the load is
            // retried on every access, and any FindStyle call on the result throws a
            // NullReferenceException.
            if (_skin == null) _skin = Resources.Load("Skin/TaleweaverSkin") as GUISkin;
            return _skin;
        }
    }

    /// <summary>
    /// Label column widths in pixels: wide for toggles and radios, normal for text fields, areas
    /// and dropdowns, and short for the Small variants.
    /// </summary>
    const int WIDE_LABEL_WIDTH = 140, NORMAL_LABEL_WIDTH = 100, SHORT_LABEL_WIDTH = 70;

    // --------------------------------------------------------------- STYLES

        // GUIStyles:

    public static GUIStyle darkBackground { get { return skin.FindStyle("BackgroundDark"); } }
    /// <summary>
    /// The style is looked up by name in the skin on every access, not cached.
    /// </summary>
    public static GUIStyle framedBackground { get { return skin.FindStyle("InfoBox"); } }
    public static GUIStyle multiLineLabel { get { return skin.FindStyle("MultiLineLabel"); } }

    // --------------------------------------------------------------- MESSAGES

        // A box with a warning icon that denotes a warning message:

    public static void WarningLabel(string text)
    {
        // The icon is loaded from Resources on each call.
        GUILayout.Label(new GUIContent(text, Resources.Load("Images/icon_warning") as Texture2D), skin.FindStyle("Warning"));
    }

        // A box with an info icon that denotes a guide:

    public static void InfoLabel(string text)
    {
        GUILayout.Label(new GUIContent(text, Resources.Load("Images/icon_info") as Texture2D), skin.FindStyle("InfoBox"));
    }

        // A heading above a section:

    public static void Heading(string text)
    {
        GUILayout.Label(text, EditorStyles.largeLabel);
    }

        // A box with a title, and centered data below it:

    public static void DataLabel(string title, string data)
    {
        GUILayout.BeginVertical(ToolkitStyles.framedBackground);
        // The title is upper-cased, so a null title throws before anything inside the group is
        // drawn.
        EditorGUILayout.LabelField(title.ToUpper(), EditorStyles.centeredGreyMiniLabel);
        GUILayout.Label(data, multiLineLabel);
        GUILayout.EndVertical();
    }

        // A warning label with a button to fix the issue:

    public static bool SingleButtonError(string data, string buttonWord, int buttonWidth = 40)
    {
        bool clicked;
        // Draws the row as an 18x18 warning icon, then the message, then a fixed-width button.
        GUILayout.BeginHorizontal(darkBackground);

        GUILayout.Label(new GUIContent(Resources.Load("Images/icon_warning") as Texture2D),
        GUILayout.Height(18), GUILayout.Width(18));

        GUILayout.Label(data);
        // True only on the frame the button is clicked, which the caller uses to run its fix.
        clicked = Button(buttonWord, GUILayout.Width(buttonWidth));

        GUILayout.EndHorizontal();
        return clicked;
    }

    // --------------------------------------------------------------- INPUT CONTROLS

        // Left-aligned label and text field on the same line:

    public static string SmallLabelTextField(string label, string text, params GUILayoutOption[] options)
    {
        return LabelTextFieldImpl(new GUIContent(label), text, SHORT_LABEL_WIDTH, options);
    }

    public static string SmallLabelTextField(GUIContent content, string text, params GUILayoutOption[] options)
    {
        return LabelTextFieldImpl(content, text, SHORT_LABEL_WIDTH, options);
    }

    public static string LabelTextField(string label, string text, params GUILayoutOption[] options)
    {
        return LabelTextFieldImpl(new GUIContent(label), text, NORMAL_LABEL_WIDTH, options);
    }

    public static string LabelTextField(GUIContent content, string text, params GUILayoutOption[] options)
    {
        return LabelTextFieldImpl(content, text, NORMAL_LABEL_WIDTH, options);
    }

    private static string LabelTextFieldImpl(GUIContent content, string text, int labelSize, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(content, skin.label, GUILayout.Width(labelSize));
        // The edited string replaces the local copy and is returned, so the caller must assign it
        // back.
        text = EditorGUILayout.TextField(text, skin.textField, options);
        GUILayout.EndHorizontal();
        return text;
    }

        // Left-aligned label and text area on the same line:

    public static string LabelTextArea(string label, string text, params GUILayoutOption[] options)
    {
        return LabelTextAreaImpl(new GUIContent(label), text, NORMAL_LABEL_WIDTH, options);
    }

    public static string LabelTextArea(GUIContent content, string text, params GUILayoutOption[] options)
    {
        return LabelTextAreaImpl(content, text, NORMAL_LABEL_WIDTH, options);
    }

    private static string LabelTextAreaImpl(GUIContent content, string text, int labelSize, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(content, skin.label, GUILayout.Width(labelSize));
        text = EditorGUILayout.TextArea(text, skin.textArea, options);
        GUILayout.EndHorizontal();
        return text;
    }

        // Left-aligned label and toggle on the same line:

    public static bool SmallLabelToggle(string label, bool value, params GUILayoutOption[] options)
    {
        return LabelToggleImpl(new GUIContent(label), value, SHORT_LABEL_WIDTH, options);
    }

    public static bool SmallLabelToggle(GUIContent content, bool value, params GUILayoutOption[] options)
    {
        return LabelToggleImpl(content, value, SHORT_LABEL_WIDTH, options);
    }

    public static bool LabelToggle(string label, bool value, params GUILayoutOption[] options)
    {
        return LabelToggleImpl(new GUIContent(label), value, WIDE_LABEL_WIDTH, options);
    }

    public static bool LabelToggle(GUIContent content, bool value, params GUILayoutOption[] options)
    {
        return LabelToggleImpl(content, value, WIDE_LABEL_WIDTH, options);
    }

    private static bool LabelToggleImpl(GUIContent content, bool value, int labelSize, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(content, skin.label, GUILayout.Width(labelSize));
        // The toggle gets empty text because the left-hand label column already names it.
        value = GUILayout.Toggle(value, "", skin.toggle, options);
        GUILayout.EndHorizontal();
        return value;
    }

        // Left-aligned label and radio button on the same line:

    public static bool LabelRadio(string label, bool value, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(new GUIContent(label), skin.label, GUILayout.Width(WIDE_LABEL_WIDTH));
        // The string "radio" converts implicitly to a GUIStyle looked up by name in the active
        // GUI.skin, not in the skin loaded above.
        value = GUILayout.Toggle(value, "", "radio", options);
        GUILayout.EndHorizontal();
        return value;
    }

            // Left aligned set of radio buttons and their output (versus an enum):

    public enum RadioBoolState { Unset, Yes, No };

    public static void LabelRadioBoolHeader(string yesLabel, string noLabel)
    {
        GUILayout.BeginHorizontal();
        // Empty spacer label that pushes the two headers to the right, so they sit above the radio
        // columns.
        GUILayout.Label("", skin.label, GUILayout.Width(124));

        // The shared label style's alignment is changed in place to centre the headers. It must be
        // restored afterwards, or every later label using skin.label would stay centred.
        TextAnchor ta = skin.label.alignment; skin.label.alignment = TextAnchor.UpperCenter;
        GUILayout.Label(yesLabel, skin.label, GUILayout.Width(50));
        GUILayout.Label(noLabel, skin.label, GUILayout.Width(50));
        skin.label.alignment = ta;

        GUILayout.EndHorizontal();
    }

    public static RadioBoolState LabelRadioBool(string label, RadioBoolState value, params GUILayoutOption[] options)
    {
        return LabelRadioBoolImpl(new GUIContent(label), value, WIDE_LABEL_WIDTH, options);
    }

    public static RadioBoolState LabelRadioBool(GUIContent content, RadioBoolState value, params GUILayoutOption[] options)
    {
        return LabelRadioBoolImpl(content, value, WIDE_LABEL_WIDTH, options);
    }

    private static RadioBoolState LabelRadioBoolImpl(GUIContent content, RadioBoolState value, int labelSize, params GUILayoutOption[] options)
    {
        // Output starts as the incoming value, so an Unset state stays Unset until one of the
        // radios is clicked.
        RadioBoolState output = value;

        GUILayout.BeginHorizontal();
        GUILayout.Label(content, skin.label, GUILayout.Width(labelSize));

        // Returns true while Yes is the current value or on the frame Yes is clicked, so output
        // becomes Yes in either case.
        if (GUILayout.Toggle(value == RadioBoolState.Yes, "", "radio", GUILayout.Width(50)))
            output = RadioBoolState.Yes;

        // With value Yes and a click on No, the first toggle still returns true, but this one also
        // returns true and overwrites output with No. With value No and a click on Yes, output
        // becomes Yes, so output == value is false and No is drawn off, which lets the Yes click
        // win. With value No and no click, both checks hold and No stays selected.
        if (GUILayout.Toggle(value == RadioBoolState.No && output == value, "", "radio", options))
            output = RadioBoolState.No;

        GUILayout.EndHorizontal();
        return output;
    }

        // Left aligned label and horizontal dropdown on the same line:

    public static void SmallLabelDropdown(string label, string[] dropdownOptions, int selectedOption, GenericMenu.MenuFunction2 callback, params GUILayoutOption[] options)
    {
        LabelDropdownImpl(label, dropdownOptions, selectedOption, callback, SHORT_LABEL_WIDTH, options);
    }

    public static void LabelDropdown(string label, string[] dropdownOptions, int selectedOption, GenericMenu.MenuFunction2 callback, params GUILayoutOption[] options)
    {
        LabelDropdownImpl(label, dropdownOptions, selectedOption, callback, NORMAL_LABEL_WIDTH, options);
    }

    public static void LabelDropdownImpl(string label, string[] dropdownOptions, int selectedOption, GenericMenu.MenuFunction2 callback, int labelSize, params GUILayoutOption[] options)
    {
        GUILayout.BeginHorizontal();
        GUILayout.Label(label, skin.label, GUILayout.Width(labelSize));

        // The button shows dropdownOptions[selectedOption], so an empty array or an out-of-range
        // index throws here.
        if (EditorGUILayout.DropdownButton(new GUIContent(dropdownOptions[selectedOption]), FocusType.Keyboard, options))
        {
            GenericMenu menu = new GenericMenu();
            for (int i = 0; i < dropdownOptions.Length; i++)
            {
                string option = dropdownOptions[i];
                // The current option gets a tick, and the callback receives the boxed index i
                // rather than the option text.
                menu.AddItem(new GUIContent(option), selectedOption.Equals(i), callback, i);
            }
            // The menu opens at the mouse, and the choice arrives later through the callback.
            // selectedOption does not change unless the caller updates it from that callback.
            menu.ShowAsContext();
        }

        GUILayout.EndHorizontal();
    }

        // A dropdown without a label, as LabelDropdown draws it:

    public static void Dropdown(string[] dropdownOptions, int selectedOption, GenericMenu.MenuFunction2 callback, params GUILayoutOption[] options)
    {
        // Same menu logic as LabelDropdownImpl, but with no label and no horizontal group, so the
        // caller controls the layout.
        if (EditorGUILayout.DropdownButton(new GUIContent(dropdownOptions[selectedOption]), FocusType.Keyboard, options))
        {
            GenericMenu menu = new GenericMenu();
            for (int i = 0; i < dropdownOptions.Length; i++)
            {
                menu.AddItem(new GUIContent(dropdownOptions[i]), selectedOption.Equals(i), callback, i);
            }
            menu.ShowAsContext();
        }
    }

        // A labeled button that uses the standard Taleweaver style:

    public static bool Button(string text, params GUILayoutOption[] options)
    {
        // Every Button overload draws with the skin's button style, so all buttons match.
        return GUILayout.Button(text, skin.button, options);
    }

    public static bool Button(Texture icon, params GUILayoutOption[] options)
    {
        return GUILayout.Button(icon, skin.button, options);
    }

    public static bool Button(GUIContent content, params GUILayoutOption[] options)
    {
        return GUILayout.Button(content, skin.button, options);
    }

    // --------------------------------------------------------------- EDITOR GUI

        // Opens a framed field with a title above its contents:
    public static void StartLabeledField(string labelText)
    {
        // Opens the same framed vertical group that DataLabel uses. Controls the caller draws next
        // stay inside the frame until EndLabeledField runs.
        GUILayout.BeginVertical(ToolkitStyles.framedBackground);
        EditorGUILayout.LabelField(labelText.ToUpper(), EditorStyles.centeredGreyMiniLabel);
    }
    
    // Closes a framed field opened by StartLabeledField:
    public static void EndLabeledField()
    {
       // Must be paired with exactly one StartLabeledField in the same GUI pass, or the layout
       // groups stay unbalanced.
       GUILayout.EndVertical();
    }
}

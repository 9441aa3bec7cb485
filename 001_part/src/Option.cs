/*
 * Defines the selectable answers of a question. Each option carries an id, a label, an optional
 * note, and the tags and followup ids it contributes when selected. DrawOption puts a
 * subclass-drawn control and the note in a vertical layout group and returns the control's new
 * selected state. The radio and checkbox kinds differ only in the control they draw.
 */
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;

public abstract class Option
{
    public NGuid Id;
    public string Text;
    public string Note;
    public NGuid[] Tags;
    public NGuid[] Followups;

    protected Option(NGuid id, string text, string note, NGuid[] tags, NGuid[] followups = null)
    {
        Id = id;
        Text = text;
        Note = note;
        Tags = tags;
        Followups = followups;
    }

    /// <summary>
    /// The caller passes in the current state and must keep the returned value, because nothing is
    /// stored on the option itself.
    /// </summary>
    public bool DrawOption(bool selected)
    {
        GUILayout.BeginVertical();
        selected = DrawBody(selected);
        DrawNote();
        GUILayout.EndVertical();
        return selected;
    }

    protected abstract bool DrawBody(bool selected);

    protected void DrawNote()
    {
        if (Note != null)
        {
            GUILayout.Label(" └ "+Note, EditorStyles.wordWrappedMiniLabel);
        }
    }
}

public class RadioOption : Option
{
    public RadioOption(NGuid id, string text, string description = null, NGuid[] tags = null, NGuid[] showFollowup = null) :
        base(id, text, description, tags, showFollowup)
    {
    }

    protected override bool DrawBody(bool selected)
    {
        return ToolkitStyles.LabelRadio(Text, selected);
    }
}

public class CheckboxOption : Option
{
    public CheckboxOption(NGuid id, string text, string description = null, NGuid[] tags = null, NGuid[] showFollowup = null) :
        base(id, text, description, tags, showFollowup)
    {
    }

    protected override bool DrawBody(bool selected)
    {
        return ToolkitStyles.LabelToggle(Text, selected);
    }
}

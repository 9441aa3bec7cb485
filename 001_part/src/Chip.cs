/*
 * Editor IMGUI widgets called "chips" that show a payload as a help-box row, with an optional
 * prefix label and an optional action button. The abstract base holds the shared button content
 * and prefix. Each subclass holds one payload (tag ids, a custom tag or a string) and a callback
 * that gets that payload when its button is clicked. DrawChipList lays any mix of chips out in
 * rows. All drawing goes through GUILayout, so calls must come from an OnGUI pass with begin/end
 * pairs kept balanced.
 */
using System;
using UnityEngine;
using UnityEditor;
using System.Linq;
using System.Collections.Generic;
using Bounce.Unmanaged;
using Bounce.TaleSpire.AssetManagement;

public abstract class Chip
{
    #region Functions

    /// <summary>
    /// Draws only the action button, with no frame, prefix or payload text.
    /// </summary>
    public abstract void DrawAsButton();

    /// <summary>
    /// Draws the full row: a help box with the prefix, the payload text and then the button.
    /// </summary>
    public abstract void Draw();

    #endregion


    #region Constructor

    protected Chip(GUIContent buttonContent, GUIContent prefix)
    {
        _buttonContent = buttonContent;
        _prefix = prefix;
    }

    #endregion


    #region Static Functions

    /// <summary>
    /// With the default int.MaxValue columns, every chip goes on one row; drawAsButton picks
    /// DrawAsButton over Draw for every chip.
    /// </summary>
    public static void DrawChipList(IReadOnlyCollection<Chip> chips, int columns = int.MaxValue, bool drawAsButton = false)
    {
        GUILayout.BeginHorizontal();

        for (int i = 0; i < chips.Count(); i++)
        {
            // Starts a new row before every index that is a multiple of columns, except the first;
            // with columns 3 and 7 chips, the rows hold indices 0-2, 3-5 and 6.
            if (i % columns == 0 && i > 0)
            {
                // The flexible space left-aligns each finished row.
                GUILayout.FlexibleSpace();

                GUILayout.EndHorizontal();
                GUILayout.BeginHorizontal();
            }

            if (drawAsButton)
            {
                chips.ElementAt(i).DrawAsButton();
            }
            else
            {
                chips.ElementAt(i).Draw();
            }
        }

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();
    }

    #endregion


    #region Fields

    protected GUIContent _buttonContent;
    protected GUIContent _prefix;

    #endregion
}
public class TagChip : Chip
{
    #region Functions

    public override void DrawAsButton()
    {
        // Short-circuiting means the button is not drawn at all unless both the content and the
        // callback are set.
        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            // The callback receives the same id array the chip was built with.
            _buttonCallback(_ids);
        }
    }

    public override void Draw()
    {
        GUILayout.BeginHorizontal(EditorStyles.helpBox);

        if (_prefix != null)
        {
            GUILayout.Label(_prefix, ToolkitStyles.skin.label);
        }


        var tags = new List<string>();
        // Every id must be a key in _tagList, because the Dictionary indexer throws
        // KeyNotFoundException for a missing key.
        for (var i = 0; i < _ids.Length; i++)
        {
            tags.Add(_tagList[_ids[i]].Text);
        }
        // The looked-up texts are joined in id order, so tags "Forest" and "Tree" show as "Forest,
        // Tree".
        GUILayout.Label(string.Join(", ", tags), ToolkitStyles.skin.label, GUILayout.ExpandWidth(false));

        // Adds a 5-pixel gap between the text and the button.
        GUILayout.Space(5);

        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            _buttonCallback(_ids);
        }

        GUILayout.EndHorizontal();
    }

    #endregion


    #region Constructor

    /// <summary>
    /// Stores the arrays and dictionary as given, so later changes by the caller show up on the
    /// next draw.
    /// </summary>
    public TagChip(NGuid[] ids, Dictionary<NGuid, TagData> tagList,GUIContent buttonContent, GUIContent prefix, Action<NGuid[]> buttonCallback) : base(buttonContent, prefix)
    {
        _ids = ids;
        _tagList = tagList;
        _buttonCallback = buttonCallback;
    }

    #endregion


    #region Static Functions

    #endregion


    #region Fields

    private readonly NGuid[] _ids;
    private readonly Dictionary<NGuid,TagData> _tagList;
    private readonly Action<NGuid[]> _buttonCallback;

    #endregion
}
public class CustomChip : Chip
{
    #region Functions

    public override void DrawAsButton()
    {
        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            _buttonCallback(_tag);
        }
    }

    public override void Draw()
    {
        GUILayout.BeginHorizontal(EditorStyles.helpBox);

        if (_prefix != null)
        {
            GUILayout.Label(_prefix, ToolkitStyles.skin.label);
        }

        // The tag's text and language are separated by four spaces.
        string text = $"{_tag.Text}    {_tag.Language}";
        GUILayout.Label(text, ToolkitStyles.skin.label, GUILayout.ExpandWidth(false));

        GUILayout.Space(5);

        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            _buttonCallback(_tag);
        }

        GUILayout.EndHorizontal();
    }

    #endregion


    #region Constructor

    public CustomChip(CustomTag tag, GUIContent buttonContent, GUIContent prefix, Action<CustomTag> buttonCallback) : base(buttonContent, prefix)
    {
        _tag = tag;
        _buttonCallback = buttonCallback;
    }

    #endregion


    #region Static Functions

    #endregion


    #region Fields

    private readonly CustomTag _tag;
    private readonly Action<CustomTag> _buttonCallback;

    #endregion
}
public class StringChip : Chip
{
    #region Functions

    public override void DrawAsButton()
    {
        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            _buttonCallback(_text);
        }
    }

    public override void Draw()
    {
        GUILayout.BeginHorizontal(EditorStyles.helpBox);

        if (_prefix != null)
        {
            GUILayout.Label(_prefix, ToolkitStyles.skin.label);
        }

        GUILayout.Label(_text, ToolkitStyles.skin.label, GUILayout.ExpandWidth(false));

        GUILayout.Space(5);

        if (_buttonContent != null && _buttonCallback != null && ToolkitStyles.Button(_buttonContent, GUILayout.ExpandWidth(false)))
        {
            _buttonCallback(_text);
        }

        GUILayout.EndHorizontal();
    }

    #endregion


    #region Constructor

    /// <summary>
    /// The prefix and callback are optional; leaving the callback null hides the button in both
    /// draw modes.
    /// </summary>
    public StringChip(string text, GUIContent buttonContent, GUIContent prefix = null, Action<string> buttonCallback = null) : base(buttonContent, prefix)
    {
        _text = text;
        _buttonCallback = buttonCallback;
    }

    #endregion


    #region Static Functions

    #endregion


    #region Fields

    private readonly string _text;
    private readonly Action<string> _buttonCallback;

    #endregion
}

/*
 * Renders a tag question's entries as indented toggles, ten per page, with a pager row above them.
 * The page count is fixed once in the constructor from the entry count. Each DrawBody pass draws
 * the pager first, so a pager click changes _currentPage before that same pass draws the entries.
 * If any visible toggle changes, its Selected flag is updated and InteractionCallback fires once
 * for the pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;
using Bounce.TaleSpire.AssetManagement;

public class QueryQuestion : QueryQuestionBase
{
    private readonly int _pageCount;
    private int _currentPage = 0;

    private int _pageSize = 10;

    public QueryQuestion(NGuid id, string header, string note, bool showRoot, NGuid rootTag,
            Dictionary<NGuid, TagData> metaTags, Dictionary<NGuid, TagData> tagList, QuestionCondition[] conditions = null)
        : this(id, header, note, showRoot, new[] { rootTag }, metaTags, tagList, conditions)
    { }

    public QueryQuestion(NGuid id, string header, string note, bool showRoot, NGuid[] rootTags,
            Dictionary<NGuid, TagData> metaTags, Dictionary<NGuid, TagData> tagList, QuestionCondition[] conditions = null)
        : base(id, header, note, showRoot, rootTags, metaTags, tagList, conditions)
    {
        // Ceiling division with a floor of one: 25 entries give (25 + 9) / 10 = 3 pages, and 0
        // entries still give 1 page, so page 0 always exists.
        _pageCount = Math.Max(1, (_entries.Count + _pageSize - 1) / _pageSize);
    }

    private void DrawEntries(int page)
    {
        bool changed = false;
        int startIndex = page * _pageSize;
        // Stops at whichever comes first, the page end or the list end, so the last page can hold
        // fewer than ten entries; entries whose tag is not in _tagList draw nothing.
        for (var i = startIndex; i < _entries.Count && i < startIndex + _pageSize; i++)
        {
            var parentTag = _entries[i].Tag;
            if (_tagList.TryGetValue(parentTag, out var entry))
            {
                // With the root hidden, every indent drops one level: an entry at Indent 2 gets 4
                // leading spaces instead of 8.
                var rslt = ToolkitStyles.LabelToggle(new string(' ', (_entries[i].Indent - (_showRoot ? 0 : 1)) * 4) + entry.Text, _entries[i].Selected);
                changed = changed || rslt != _entries[i].Selected;
                _entries[i].Selected = rslt;
            }
        }

        if (changed)
        {
            InteractionCallback?.Invoke();
        }
    }

    private void DrawPager()
    {
        // A single page needs no navigation, so no pager row is drawn at all.
        if (_pageCount == 1)
        {
            return;
        }
        
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();

        // On the first page both back buttons are disabled; GUI.enabled is restored before the
        // label, so only those buttons are greyed.
        if (_currentPage == 0) 
        {
            GUI.enabled = false;
        }
        
        if(ToolkitStyles.Button("<<"))
        {
            _currentPage = 0;
        }
        
        if(ToolkitStyles.Button("<-"))
        {
            _currentPage = Math.Max(_currentPage - 1, 0);
        }
        
        GUI.enabled = true;
        
        GUILayout.Label((_currentPage + 1) + "/" + _pageCount, ToolkitStyles.skin.label);

        if (_currentPage == _pageCount - 1) 
        {
            GUI.enabled = false;
        }
        if(ToolkitStyles.Button("->"))
        {
            _currentPage = Math.Min(_currentPage + 1, _pageCount - 1);
        }
        if(ToolkitStyles.Button(">>"))
        {
            _currentPage = _pageCount - 1;
        }
        GUI.enabled = true;
        
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    protected override void DrawBody(bool scrollable)
    {
        DrawPager();
        DrawEntries(_currentPage);
    }
}

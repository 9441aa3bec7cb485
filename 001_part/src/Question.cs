/*
 * Models questionnaire questions drawn with the immediate-mode editor GUI, whose answers are kept
 * as option and tag identifiers. Tag conditions can hide a question, and a question can be drawn
 * framed or frameless, prefilled from existing tag sets, and turned to and from a flat identifier
 * list whose first item is the question's own Id. Option-based questions keep a Selected flag per
 * option and collect the tags and followups of ticked options; the radio and select variants
 * differ in how a click changes that array. Tag-tree questions flatten a tag hierarchy into
 * sorted, indented entries at construction, and user changes are reported through
 * InteractionCallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;
using AssetManagement = Bounce.TaleSpire.AssetManagement;

/// <summary>
/// A single tag test for EvaluateConditions: it passes when the tag is present and Exclude is
/// false, or when the tag is absent and Exclude is true.
/// </summary>
public class QuestionCondition
{
    /// <summary>
    /// entity needs to have this tag or not have this tag
    /// </summary>
    public NGuid Tag;

    /// <summary>
    /// false - include, true - exclude
    /// </summary>
    public bool Exclude;

    public QuestionCondition(NGuid tag, bool exclude)
    {
        Tag = tag;
        Exclude = exclude;
    }
}

public abstract class Question
{
    /// <summary>
    /// An unique identification for the question
    /// must not collide with options in the question and their answers
    /// </summary>
    public NGuid Id;

    public string Header;
    public string Note;
    public bool IsFollowup;
    public QuestionCondition[] Conditions;

    /// <summary>
    /// Invoked after a draw call changes the answer, so the owner can react; a null value is
    /// skipped.
    /// </summary>
    public Action InteractionCallback;

    protected Question(NGuid id, string header, string note, QuestionCondition[] conditions)
    {
        Id = id;
        Header = header;
        Note = note;
        Conditions = conditions;
        // Starts false; when set true, DrawQuestionImpl indents the question by 25 pixels.
        IsFollowup = false;
    }

    /// <summary>
    /// Returns true only when every condition passes, and also when Conditions is null. Example:
    /// conditions (A, include) and (B, exclude) with tags [A, C] pass; with [A, B] the second
    /// condition fails and the loop returns false at once.
    /// </summary>
    public bool EvaluateConditions(NGuid[] tags)
    {
        if (Conditions == null)
        {
            return true;
        }

        for (int i = 0; i < Conditions.Length; i++)
        {
            QuestionCondition condition = Conditions[i];
            //if tag is present and exclude return false
            //if tag is not present and not exclude return false
            if (tags.Contains(condition.Tag) && condition.Exclude ||
                !tags.Contains(condition.Tag) && !condition.Exclude)
            {
                return false;
            }
        }

        return true;
    }

    private void DrawHeader()
    {
        if (Header != null)
        {
            ToolkitStyles.Heading(Header);
        }

        if (Note != null)
        {
           GUILayout.Label(Note, EditorStyles.wordWrappedMiniLabel);
        }
    }

    /// <summary>
    /// Opens a horizontal group and then a vertical one, and closes both at the end, so the Begin
    /// and End calls must stay paired. When conflicted, a warning label is drawn and only the
    /// header is tinted orange, because GUI.color is restored before the body is drawn.
    /// </summary>
    private void DrawQuestionImpl(bool framed, bool conflicted)
    {
        GUILayout.BeginHorizontal();
        if (IsFollowup)
        {
            GUILayout.Space(25);
        }

        if (framed)
        {
            GUILayout.BeginVertical(EditorStyles.helpBox);
        }
        else
        {
            GUILayout.BeginVertical();
        }
        Color originalColor = GUI.color;
        if (conflicted)
        {
            GUILayout.BeginHorizontal();
            ToolkitStyles.InfoLabel("Some selected assets have conflicting answers for this question. Editing this question will overwrite answer for all selected assets!");
            GUILayout.EndHorizontal();
            GUI.color = new Color(1f, 0.6f, 0.2f);
        }
        DrawHeader();
        GUI.color = originalColor;
        DrawBody(framed);
        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    public void DrawQuestionFrameless(bool conflicted)
    {
        DrawQuestionImpl(false, conflicted);
    }

    public void DrawQuestion(bool conflicted)
    {
        DrawQuestionImpl(true, conflicted);
    }

    protected abstract void DrawBody(bool scrollable);

    public abstract List<int> CheckPrepopulate(NGuid[][] tags, NGuid[] activatedFollowups);
    public abstract bool Prepopulate(NGuid[][] tags, NGuid[] activatedFollowups);
    protected abstract List<int> PrepopulateImpl(NGuid[][] tags, NGuid[] activatedFollowups, bool dryRun);
    public abstract List<NGuid> GetTags();
    public abstract List<NGuid> SerializeQuestion();
    public abstract void DeserializeQuestion(List<NGuid> data);

    /// <summary>
    /// Should be used by every question deserialization
    /// </summary>
    /// <param name="index"></param>
    /// <param name="dataId"></param>
    /// <returns></returns>
    protected bool DeserializeIdCheck(int index, NGuid dataId)
    {
        // Only position 0 is checked, since that slot holds the question Id in serialized data;
        // any other index passes. A mismatch is logged and reported as false, so the caller leaves
        // its state untouched.
        if (index == 0 && dataId != Id)
        {
            Debug.LogError($"Tried deserializing data that does not belong to the right question! Data Id: {dataId}, Question Id: {Id}");
            return false;
        }

        return true;
    }
}

public abstract class OptionsQuestion : Question
{
    /// <summary>
    /// Selected runs parallel to Options: Selected[i] is the state of Options[i], and both arrays
    /// have the same length.
    /// </summary>
    public Option[] Options;
    public bool[] Selected;

    protected abstract void DrawOptions();

    protected OptionsQuestion(NGuid id, string header, string note, Option[] options, QuestionCondition[] conditions = null)
        : base(id, header, note, conditions)
    {
        Options = options;
        Selected = options != null ? new bool[options.Length] : null;
    }

    /// <summary>
    /// Leaves only setIndex selected and clears the rest. With the default of -1, or any index
    /// outside the array, no position matches and every option is cleared.
    /// </summary>
    protected void SetIndexAndClearSelection(int setIndex = -1)
    {
        for (int i = 0; i < Selected.Length; i++)
        {
            if (i == setIndex)
            {
                Selected[i] = true;
            }
            else
            {
                Selected[i] = false;
            }
        }
    }

    /// <summary>
    /// Draws the options, then a Clear button that is enabled only while at least one option is
    /// selected. ANDing into GUI.enabled keeps the button disabled inside an already disabled
    /// scope, and the previous value is restored afterwards.
    /// </summary>
    protected override void DrawBody(bool scrollable)
    {
        if (Options != null && Options.Length > 0)
        {
            DrawOptions();
        }

        bool atLeastOneSelected = false;
        for (int i = 0; i < Selected.Length; i++)
        {
            if (Selected[i])
            {
                atLeastOneSelected = true;
                break;
            }
        }
        bool guiEnabled = GUI.enabled;
        GUI.enabled &= atLeastOneSelected;
        if (ToolkitStyles.Button(" Clear ", GUILayout.ExpandWidth(false)))
        {
            SetIndexAndClearSelection();
            InteractionCallback?.Invoke();
        }
        GUI.enabled = guiEnabled;
    }

    /// <summary>
    /// Dry run: reports what would match without changing Selected.
    /// </summary>
    public override List<int> CheckPrepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        return PrepopulateImpl(tags, activatedFollowups, true);
    }

    //returns a list of list indices that were found for every question,
    // or negative indices for every selection option that caused the questionInsert to be triggered,
    // but its options don't have any tags
    //-1 means selection by followup
    protected override List<int> PrepopulateImpl(NGuid[][] tags, NGuid[] activatedFollowups, bool dryRun)
    {
        // An option with tags needs one tag set that holds all of its tags; an option without tags
        // matches when one of its followups is in activatedFollowups. Selected[i] |= !dryRun
        // leaves Selected unchanged on a dry run and otherwise only sets flags, never clears them.
        // Example: option 0 tagged [A], option 1 untagged with followup F, tags [[B], [A, C]],
        // activatedFollowups [F]; the result is [1, -1].
        List<int> indices = new List<int>();

        for (int i = 0; i < Options.Length; i++)
        {
            List<NGuid> followupsActivated = new List<NGuid>();
            if (Options[i].Followups != null)
            {
                followupsActivated =
                    activatedFollowups.Where(f => Options[i].Followups.Contains(f)).ToList();
            }
            if (Options[i].Tags != null)
            {
                // Index of a tag set holding every tag of this option, or -1 when no set does.
                int index = tags.FindIndex(t => t.ContainsAll(Options[i].Tags));
                if (index != -1)
                {
                    Selected[i] |= !dryRun;
                    indices.Add(index);
                }
            }
            else if (followupsActivated.Any(f => Options[i].Followups.Contains(f)))
            {
                Selected[i] |= !dryRun;
                // Adds -1 at most once for the whole call, however many followups were activated.
                for (int j = 0; j < followupsActivated.Count; j++)
                {
                    if (!indices.Contains(-1))
                    {
                        indices.Add(-1);
                    }
                }
            }
        }

        return indices;
    }

    /// <summary>
    /// Concatenates the followups of all selected options in option order; duplicates are kept.
    /// </summary>
    public NGuid[] GetFollowups()
    {
        List<NGuid> followups = new List<NGuid>();
        for (int i = 0; i < Options.Length; i++)
        {
            if (Selected[i] && Options[i].Followups != null)
            {
                followups.AddRange(Options[i].Followups);
            }
        }

        return followups.ToArray();
    }

    /// <summary>
    /// Collects the tags of selected options and returns null rather than an empty list when
    /// nothing contributes, unlike QueryQuestionBase.GetTags.
    /// </summary>
    public override List<NGuid> GetTags()
    {
        List<NGuid> tags = new List<NGuid>();
        for (int i = 0; i < Options.Length; i++)
        {
            if (Selected[i] && Options[i].Tags != null)
            {
                tags.AddRange(Options[i].Tags);
            }
        }

        return tags.Count > 0 ? tags : null;
    }

    /// <summary>
    /// Produces [Id, ids of selected options in option order], the layout DeserializeQuestion reads
    /// back.
    /// </summary>
    public override List<NGuid> SerializeQuestion()
    {
        List<NGuid> data = new List<NGuid>()
        {
            Id
        };
        for (int i = 0; i < Options.Length; i++)
        {
            if (Selected[i])
            {
                data.Add(Options[i].Id);
            }
        }
        return data;
    }

    /// <summary>
    /// Rejects data whose first item is not this question's Id. Otherwise it clears every selection
    /// and reselects each option whose Id appears after position 0; unknown ids are ignored.
    /// </summary>
    public override void DeserializeQuestion(List<NGuid> data)
    {
        if (data == null || !DeserializeIdCheck(0, data[0]))
        {
            return;
        }

        SetIndexAndClearSelection();

        for (int i = 1; i < data.Count; i++)
        {
            for (int j = 0; j < Options.Length; j++)
            {
                if (Options[j].Id == data[i])
                {
                    Selected[j] = true;
                    break;
                }
            }
        }
    }
}

// One option from a set can be selected
public partial class RadioQuestion : OptionsQuestion
{
    public RadioQuestion(NGuid id, string header, string description = null, Option[] options = null, QuestionCondition[] conditions = null)
        : base(id, header, description, options, conditions)
    {
    }

    /// <summary>
    /// Draws every option with its current state, then treats the first option whose drawn value
    /// differs as the click. SetIndexAndClearSelection marks that option selected even if its drawn
    /// value turned false, so clicking a selected radio keeps it selected and only Clear empties
    /// the question.
    /// </summary>
    protected override void DrawOptions()
    {
        bool[] nextSelection = new bool[Selected.Length];
        for (int i = 0; i < Options.Length; i++)
        {
            nextSelection[i] = Options[i].DrawOption(Selected[i]);
        }

        //the first true changed value is the currentSelection
        //because by the logic above we are sure only one gets changed per update
        int changedIndex = -1;
        for (int i = 0; i < Selected.Length; i++)
        {
            if (nextSelection[i] != Selected[i])
            {
                changedIndex = i;
                break;
            }
        }

        if (changedIndex != -1)
        {
            SetIndexAndClearSelection(changedIndex);
            InteractionCallback?.Invoke();
        }
    }
}

// selecting multiple options possible
// one option can be tagged as "none of the above"
public class SelectQuestion : OptionsQuestion
{
    /// <summary>
    /// Index of the "none of the above" option, or -1 when no such option was given or its id
    /// matches no option.
    /// </summary>
    private readonly int _noneOptionIndex;

    public SelectQuestion(NGuid id, string header, string description = null, Option[] options = null, NGuid defaultDeselect = default,
        QuestionCondition[] conditions = null)
        : base(id, header, description, options, conditions)
    {
        _noneOptionIndex = -1;
        if (defaultDeselect == default)
        {
            return;
        }
        for (int i = 0; i < Options.Length; i++)
        {
            if (Options[i].Id == defaultDeselect)
            {
                _noneOptionIndex = i;
                break;
            }
        }
    }

    /// <summary>
    /// Stores each option's new state right after drawing it, so a change made here to the none
    /// option is already in effect if that option is drawn later in the same pass. Example with
    /// options [A, B, None]: ticking None leaves only None selected, and ticking A unticks None.
    /// Unticking an option changes nothing else.
    /// </summary>
    protected override void DrawOptions()
    {
        for (int i = 0; i < Options.Length; i++)
        {
            bool nextSelection = Options[i].DrawOption(Selected[i]);
            bool interacted = nextSelection != Selected[i];
            Selected[i] = nextSelection;

            if (interacted)
            {
                //we can be sure every option will check this because we cannot select 2 different options at the same time
                if (nextSelection) //check if the interaction is "true", like the check-box was ticked
                {
                    if (i == _noneOptionIndex)
                    {
                        //if we selected the "none of the above" option, deselect every other option
                        SetIndexAndClearSelection(i);
                    }
                    else if (_noneOptionIndex != -1)
                    {
                        //if we select a normal option, deselect "none of the above"
                        Selected[_noneOptionIndex] = false;
                    }
                }

                InteractionCallback?.Invoke();
            }
        }
    }

    //returns true, if one or more option where found
    public override bool Prepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        return PrepopulateImpl(tags, activatedFollowups, false).Count > 0;
    }
}

public abstract class QueryQuestionBase : Question
{
    /// <summary>
    /// One row of the flattened tag tree, where Indent is the depth below the query root the row
    /// came from. Example rows added by TaxonomyQuestion carry the default tag.
    /// </summary>
    protected class Entry
    {
        public readonly NGuid Tag;
        public readonly string Text;
        public readonly string Note;
        public readonly int Indent;
        public bool Selected;

        public Entry(NGuid tag, string text, string note, int indent)
        {
            Tag = tag;
            Text = text;
            Note = note;
            Indent = indent;
            Selected = false;
        }
    }

    protected readonly NGuid[] _queryTags;
    protected readonly bool _showRoot;
    protected readonly Dictionary<NGuid, AssetManagement.TagData> _metaTags;
    protected readonly Dictionary<NGuid, AssetManagement.TagData> _tagList;
    /// <summary>
    /// Flattened tree in depth-first order; built by InitEntries and replaced by
    /// TaxonomyQuestion.CleanEntries.
    /// </summary>
    protected List<Entry> _entries;

    protected QueryQuestionBase(NGuid id, string header, string note, bool showRoot, NGuid[] queryTags,
        Dictionary<NGuid, AssetManagement.TagData> metaTags, Dictionary<NGuid, AssetManagement.TagData> tagList, QuestionCondition[] conditions = null)
        : base(id, header, note, conditions)
    {
        _showRoot = showRoot;
        _queryTags = queryTags ?? Array.Empty<NGuid>();
        _metaTags = metaTags;
        _tagList = tagList;
        _entries = new List<Entry>();
        InitEntries();
    }

    /// <summary>
    /// Builds the depth-first list from each query root, then reorders it with SortEntries(0).
    /// </summary>
    private void InitEntries()
    {
        for (int i = 0; i < _queryTags.Length; i++)
        {
            TraverseTree(_queryTags[i], 0);
        }
        _entries = SortEntries(0);
    }

    /// <summary>
    /// Looks a tag up in _tagList first and then in _metaTags; a tag found in neither is skipped
    /// together with everything below it. Roots at depth 0 get an entry only when _showRoot is set,
    /// but their children are always walked at depth + 1 through RelatedTagsReverse.
    /// </summary>
    private void TraverseTree(NGuid tag, int depth)
    {
        if (_tagList.TryGetValue(tag, out AssetManagement.TagData entry) ||
            _metaTags.TryGetValue(tag, out entry))
        {
            if (depth > 0 || _showRoot)
            {
                _entries.Add(new Entry(tag, entry.Text, entry.Note, depth));
            }

            for (int i = 0; i < entry.RelatedTagsReverse.Length; i++)
            {
                var rev = entry.RelatedTagsReverse[i];
                TraverseTree(rev, depth + 1);
            }
        }
    }

    /// <summary>
    /// Sorts the sibling group that starts at startIndex and splices each sorted subtree right
    /// after its parent, keeping depth-first order. The group ends at the first shallower entry,
    /// and a deeper entry starts a recursive sort keyed by the entry just before it. Example:
    /// traversal order B(0), A(0), y(1), x(1) becomes A, x, y, B.
    /// </summary>
    private List<Entry> SortEntries(int startIndex)
    {
        List<Entry> sorted = new List<Entry>();
        int currentLevel = 0;
        Dictionary<NGuid, List<Entry>> seen = new Dictionary<NGuid, List<Entry>>();

        for (int i = startIndex; i < _entries.Count; i++)
        {
            if (i == startIndex)
            {
                currentLevel = _entries[i].Indent;
            }

            if (_entries[i].Indent == currentLevel)
            {
                sorted.Add(_entries[i]);
            }
            else if (_entries[i].Indent > currentLevel)
            {
                seen.Add(_entries[i - 1].Tag, SortEntries(i));
            }
            else
            {
                break;
            }
        }

        // Siblings are compared by the tag string from AssetManagement.Tags.GetTagString, ignoring
        // case, and not by their display Text.
        sorted.Sort((x, y) => string.Compare(AssetManagement.Tags.GetTagString(x.Tag), AssetManagement.Tags.GetTagString(y.Tag),
            StringComparison.OrdinalIgnoreCase));

        for (int i = 0; i < sorted.Count; i++)
        {
            if (seen.TryGetValue(sorted[i].Tag, out List<Entry> list))
            {
                sorted.InsertRange(i + 1, list);
                // Skips past the inserted subtree so its entries are not looked up as parents
                // again.
                i += list.Count;
            }
        }

        return sorted;
    }

    public override List<int> CheckPrepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        return PrepopulateImpl(tags, activatedFollowups, true);
    }

    public override bool Prepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        return PrepopulateImpl(tags, activatedFollowups, false).Count > 0;
    }

    /// <summary>
    /// Keeps a stack of entry indices that forms the ancestor chain of the current entry, the entry
    /// itself included: entries at the same or a shallower indent are popped before the current one
    /// is pushed. When a tag set contains the entry's tag, that set's index is recorded, and unless
    /// dryRun the whole chain is marked selected. Example: for Animal(0), Mammal(1), Dog(2),
    /// Bird(1), the chain at Dog is Animal, Mammal, Dog and at Bird it is Animal, Bird. One index
    /// is recorded per matching entry, so indices can repeat.
    /// </summary>
    protected override List<int> PrepopulateImpl(NGuid[][] tags, NGuid[] activatedFollowups, bool dryRun)
    {
        List<int> indexMatches = new List<int>();
        Stack<int> indents = new Stack<int>();
        for (int i = 0; i < _entries.Count; i++)
        {
            //dumpster mechanism to collect all entries that were matched
            if (indents.Count == 0 || _entries[i].Indent > _entries[indents.Peek()].Indent)
            {
                indents.Push(i);
            }
            else if (_entries[i].Indent <= _entries[indents.Peek()].Indent)
            {
                while (indents.Count > 0 && _entries[i].Indent <= _entries[indents.Peek()].Indent)
                {
                    indents.Pop();
                }
                indents.Push(i);
            }

            int index = tags.FindIndex(t => t.Contains(_entries[i].Tag));
            if (index != -1)
            {
                indexMatches.Add(index);
                //metadata all up in the chain to selected
                for (int j = 0; j < indents.Count; j++)
                {
                    foreach (int ind in indents)
                    {
                        _entries[ind].Selected |= !dryRun;
                    }
                }
            }

        }

        return indexMatches;
    }

    /// <summary>
    /// Returns the tags of selected entries, without default tags and sorted, or an empty list when
    /// none are selected.
    /// </summary>
    public override List<NGuid> GetTags()
    {
        List<NGuid> tags = new List<NGuid>();
        for (int i = 0; i < _entries.Count; i++)
        {
            if (_entries[i].Selected)
            {
                if (_entries[i].Tag != default)
                {
                    tags.Add(_entries[i].Tag);
                }
            }
        }

        tags.Sort();

        return tags;
    }

    /// <summary>
    /// The layout is [Id, sorted selected tags].
    /// </summary>
    public override List<NGuid> SerializeQuestion()
    {
        List<NGuid> data = new List<NGuid>();

        data.Add(Id);
        data.AddRange(GetTags());

        return data;
    }

    /// <summary>
    /// Sets each entry's Selected to whether its tag appears anywhere in data, so every entry is
    /// overwritten, including entries whose tags are absent from data.
    /// </summary>
    public override void DeserializeQuestion(List<NGuid> data)
    {
        if (data == null || !DeserializeIdCheck(0, data[0]))
        {
            return;
        }

        for (int i = 0; i < _entries.Count; i++)
        {
            if (data.Contains(_entries[i].Tag))
            {
                _entries[i].Selected = true;
            }
            else
            {
                _entries[i].Selected = false;
            }
        }
    }
}

public class TaxonomyQuestion : QueryQuestionBase
{
    /// <summary>
    /// Maps each example text to the tags it illustrates; CollectExamples inverts it into
    /// _reverseExamplesList.
    /// </summary>
    private readonly Dictionary<string, BList<NGuid>> _exampleList;
    private readonly Dictionary<NGuid, List<string>> _reverseExamplesList;
    private readonly NGuid _excludedTagRelations;
    /// <summary>
    /// While collapsed, drawing stops once more than this many rows have been drawn, so 11 rows
    /// show.
    /// </summary>
    private readonly int _collapsedLimit = 10;
    private bool _expanded;
    /// <summary>
    /// Rows drawn in the last DrawEntries pass; DrawBody compares it with _collapsedLimit.
    /// </summary>
    private int _drawnEntries;

    public TaxonomyQuestion(NGuid id, string header, string description, bool multiSelect, NGuid rootTag,
        Dictionary<NGuid, AssetManagement.TagData> metaTags, Dictionary<NGuid, AssetManagement.TagData> tagList,
        Dictionary<string, BList<NGuid>> exampleList, NGuid hiddenRootTag = default, QuestionCondition[] conditions = null)
        : this(id, header, description, multiSelect, new NGuid[] { rootTag }, metaTags, tagList, exampleList, hiddenRootTag, conditions)
    {
    }

    /// <summary>
    /// multiSelect is passed to the base as showRoot, so it decides whether root tags get rows.
    /// </summary>
    public TaxonomyQuestion(NGuid id, string header, string description, bool multiSelect, NGuid[] rootTags,
        Dictionary<NGuid, AssetManagement.TagData> metaTags, Dictionary<NGuid, AssetManagement.TagData> tagList,
        Dictionary<string, BList<NGuid>> exampleList, NGuid hiddenRootTag = default, QuestionCondition[] conditions = null)
        : base(id, header, description, multiSelect, rootTags, metaTags, tagList, conditions)
    {
        _exampleList = exampleList;
        _excludedTagRelations = hiddenRootTag;
        _expanded = false;
        _reverseExamplesList = new Dictionary<NGuid, List<string>>();
        // Must run before CleanEntries, which reads _reverseExamplesList to add example rows.
        CollectExamples();
        CleanEntries();
    }

    /// <summary>
    /// Drops entries whose tag has a relation to the hidden root tag according to
    /// AssetManagement.Tags.HasTagRelation. After each kept obscure tag that has examples and
    /// children in _tagList, it inserts one row per example text with the default tag, one indent
    /// deeper and ahead of the tag's children.
    /// </summary>
    private void CleanEntries()
    {
        List<Entry> cleaned = new List<Entry>();
        for (int i = 0; i < _entries.Count; i++)
        {
            if (!AssetManagement.Tags.HasTagRelation(in _tagList,_entries[i].Tag, _excludedTagRelations))
            {
                cleaned.Add(_entries[i]);
                if (AssetManagement.Tags.IsTagObscure(_entries[i].Tag) && _reverseExamplesList.TryGetValue(_entries[i].Tag, out var list)
                                                                       && _tagList.TryGetValue(_entries[i].Tag, out var tag)
                                                                       && tag.RelatedTagsReverse.Length > 0)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        cleaned.Add(new Entry(default, list[j], string.Empty, _entries[i].Indent+1) );
                    }
                }
            }
        }
        _entries = cleaned;
    }

    /// <summary>
    /// Inverts _exampleList so that each linked tag gets the list of example texts that name it.
    /// </summary>
    private void CollectExamples()
    {
        for (int i = 0; i < _exampleList.Count; i++)
        {
            string text = _exampleList.ElementAt(i).Key;
            BList<NGuid> links = _exampleList.ElementAt(i).Value;

            for (int j = 0; j < links.Length; j++)
            {
                if (_reverseExamplesList.ContainsKey(links[j]))
                {
                    _reverseExamplesList[links[j]].Add(text);
                }
                else
                {
                    _reverseExamplesList.Add(links[j], new List<string>() { text });
                }
            }
        }
    }

    /// <summary>
    /// highestDepth holds the indent of the last unticked row, so the deeper rows that follow it
    /// are forced unselected and are neither drawn nor counted until a row at that depth or
    /// shallower appears; a ticked row resets it. As a result, children appear only under ticked
    /// parents, and unticking a parent clears its descendants in the same pass. InteractionCallback
    /// fires once after the loop if any toggle changed.
    /// </summary>
    private void DrawEntries()
    {
        int highestDepth = int.MaxValue;
        bool interacted = false;
        _drawnEntries = 0;
        for (int i = 0; i < _entries.Count; i++)
        {
            // Checked before drawing: after the eleventh drawn row _drawnEntries is 11, which
            // exceeds the limit of 10.
            if (_drawnEntries > _collapsedLimit && !_expanded )
            {
                break;
            }

            if (_entries[i].Indent > highestDepth)
            {
                //do not allow anything to be selected "upwards" of un-selectable branches
                _entries[i].Selected = false;
                continue;
            }

            // A row is a leaf when the next entry is not deeper; a parent gets "v " when ticked
            // and "> " when not.
            bool leaf = i + 1 >= _entries.Count || !(_entries[i + 1].Indent > _entries[i].Indent);
            string hierarchyChars = leaf ? "" : _entries[i].Selected ? "v " : "> ";

            // Four spaces per level, shifted so the shallowest shown level has none: without root
            // rows, an entry at indent 2 gets 4 spaces.
            string indentString = new string(' ', (_entries[i].Indent - (_showRoot ? 0 : 1)) * 4);
            bool newSelection = ToolkitStyles.LabelToggle(indentString + hierarchyChars + _entries[i].Text, _entries[i].Selected);
            interacted |= newSelection != _entries[i].Selected;
            _entries[i].Selected = newSelection;

            //if we are not selected child entries become unselectable
            if (!_entries[i].Selected)
            {
                highestDepth = _entries[i].Indent;
            }
            else
            {
                highestDepth = int.MaxValue;
            }

            if (!string.IsNullOrEmpty(_entries[i].Note))
            {
                DrawTagNote(indentString, _entries[i].Note);
            }

            if (AssetManagement.Tags.IsTagObscure(_entries[i].Tag))
            {
                // The example line is shown only for leaves and unticked rows.
                if (leaf || !newSelection)
                {
                    DrawSynonymEntry(indentString, _entries[i].Tag);
                }
            }

            _drawnEntries++;
        }

        if (interacted)
        {
            InteractionCallback?.Invoke();
        }
    }

    private void DrawSynonymEntry( string indentString, NGuid tag)
    {
        if (_reverseExamplesList.TryGetValue(tag, out List<string> list) )
        {
            GUILayout.Label(indentString+" └ eg: "+ string.Join(", ", list), EditorStyles.wordWrappedMiniLabel);
        }
        }

    private void DrawTagNote(string indentString, string note)
    {
        GUILayout.Label(indentString+" └ "+note, EditorStyles.wordWrappedMiniLabel);
    }

    private void DrawExpander()
    {
        string buttonText = "Expand";
        if (_expanded)
        {
            buttonText = "Collapse";
        }
        GUILayout.BeginHorizontal();
        GUILayout.FlexibleSpace();
        if (ToolkitStyles.Button(buttonText))
        {
            _expanded = !_expanded;
        }
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// DrawEntries must run first because it sets _drawnEntries. The expander appears only when
    /// more rows than the limit were drawn, so a short visible list hides it even while expanded.
    /// </summary>
    protected override void DrawBody(bool scrollable)
    {
        DrawEntries();

        if (_drawnEntries > _collapsedLimit)
        {
            DrawExpander();
        }
    }
}

/*
 * Shows a questionnaire's suggestions as clickable lists split into two groups on every draw.
 * Suggestions the questionnaire reports it can prepopulate, minus any carrying an excluded tag,
 * are drawn with Prepopulate as the click action. The rest are drawn with AddManualTag. The
 * question holds no answer of its own: its prepopulation overrides report nothing, and its tag and
 * serialization overrides return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;

public class SuggestionSelectionQuestion : Question
{
    /// <summary>
    /// Suggestions offered by this question; they are re-sorted into the two groups on each draw.
    /// </summary>
    private readonly TagQuestionnaire.Suggestion[] _suggestions;
    /// <summary>
    /// Questionnaire that decides which suggestions can prepopulate and supplies the click actions.
    /// </summary>
    private readonly TagQuestionnaire _questionnaire;

	public SuggestionSelectionQuestion(NGuid id, string header, string note, TagQuestionnaire.Suggestion[] suggestions, TagQuestionnaire questionnaire, QuestionCondition[] conditions = null) : base(id, header, note, conditions)
	{
        _suggestions = suggestions;
        _questionnaire = questionnaire;
    }

    protected override void DrawBody(bool scrollable)
    {
        var populatableIndices = _questionnaire.CanPrepopulate(_suggestions);
        // A suggestion that CanPrepopulate accepts but that carries an excluded tag is dropped
        // here; since nonPopulatable only takes rejected indices, it appears in neither list.
        var populatable = _suggestions.Where((_, i) => populatableIndices.Contains(i)).Where(s => !s.Tags.Any(t => _questionnaire.ExcludedTags.Contains(t))).ToList();
        
        if(populatable.Count > 0) 
        {
            GUILayout.Label("Click to use suggestion to fill in questionnaire", EditorStyles.wordWrappedMiniLabel);

            _questionnaire.DrawSuggestionList(populatable, _questionnaire.Prepopulate, 4);
        }
        
        var nonPopulatable = _suggestions.Where((_, i) => !populatableIndices.Contains(i)).ToList();
        
        if(nonPopulatable.Count > 0) 
        {
            GUILayout.Label("Click to add suggestions as manual tag", EditorStyles.wordWrappedMiniLabel);
            _questionnaire.DrawSuggestionList(nonPopulatable, _questionnaire.AddManualTag, 4);
        }
    }

    public override List<int> CheckPrepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        /// Handled by prepopulating tags
        return Enumerable.Empty<int>().ToList();
    }

    public override bool Prepopulate(NGuid[][] tags, NGuid[] activatedFollowups)
    {
        /// Handled by prepopulating tags
        return false;
    }

    protected override List<int> PrepopulateImpl(NGuid[][] tags, NGuid[] activatedFollowups, bool dryRun)
    {
        /// Handled by prepopulating tags
        return new List<int>();
    }

    /// <summary>
    /// Returns null rather than an empty list; SerializeQuestion also returns null and
    /// DeserializeQuestion ignores its input, so this question keeps no state to save or restore.
    /// </summary>
    public override List<NGuid> GetTags()
    {
        /// Handled by prepopulating tags
        return null;
    }

    public override List<NGuid> SerializeQuestion()
    {
        /// No actual serializable question
        return null;
    }

    public override void DeserializeQuestion(List<NGuid> data)
    {
        /// No actual Serializable question
    }
}

/*
 * Holds the state of one tag questionnaire and draws it as an editor GUI. The tags come from three
 * sources: answers to predefined questions, tags the user adds by hand, and free-text custom tags.
 * Run is the central pass. It evaluates which questions apply given the previous pass's FinalTags,
 * collects and expands their tags through related-tag links, and adds expanded manual tags into
 * FinalTags, skipping excluded tags. User actions change the manual, excluded and custom lists and
 * set ShouldRunCallback instead of acting at once. Answers move in and out as lists of ids whose
 * first element is the question id, either directly or as JSON through the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalreLor;
using Bounce.ManagedCollections;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;

/// <summary>
/// Each instance owns its own question set, so answers and tag lists are per questionnaire; several
/// instances can be compared or merged through SerializeQuestions and FindConflictingAnswers.
/// </summary>
public class TagQuestionnaire
{
	/// <summary>
	/// Question ids whose answers differ between merged sources; every DrawQuestion call passes
	/// whether its question id is in this list so the question can be shown as conflicting.
	/// </summary>
	public List<NGuid> ConflictingAnswers { get; private set; } = new List<NGuid>();

	public readonly DbContentKind ContentKind;
	
	private readonly TagQuestions _questions;
	/// <summary>
	/// Ids of the questions that applied during the last Run, in draw order; SerializeQuestions
	/// reads it, so a Run must happen before serializing or the result reflects an older pass.
	/// </summary>
	private readonly List<NGuid> _drawnQuestions;

	/// <summary>
	/// Tag id to tag data, used for display text and for RelatedTags during expansion; indexing it
	/// with an unknown id throws KeyNotFoundException.
	/// </summary>
	private readonly Dictionary<NGuid, TagData> _tagList; 
	/// <summary>
	/// Synonym text mapped to the one or more tag ids it stands for.
	/// </summary>
	private readonly Dictionary<string, BList<NGuid>> _synonymList; 
	/// <summary>
	/// Tag display text mapped back to its id, used to turn search hits and typed text into ids.
	/// </summary>
	private readonly Dictionary<string, NGuid> _stringTagList; 
	private readonly List<string> _tags;
	private readonly List<string> _synonyms;

	private Vector2 _scrollPos;
	public List<string> AssetNames = new List<string>();

	/// <summary>
	/// Tags produced by questions in the latest Run, already expanded and minus exclusions; Run
	/// clears and refills it each pass.
	/// </summary>
	private List<NGuid> _questionTags;

	/// <summary>
	/// Only the creature content kind loads questions and assigns the tag, text and synonym
	/// lookups; these are readonly, so no later code can assign them.
	/// </summary>
	public TagQuestionnaire(DbContentKind contentKind, Action interactionCallback = null)
	{
		ContentKind = contentKind;
		
		_drawnQuestions = new List<NGuid>();
		_questions = new TagQuestions();
		if (ContentKind == DbContentKind.Creature)
		{
			_questions.LoadCreatureQuestions();
			_tagList = Tags.CreatureTags;
			_stringTagList = Tags.CreatureTagTexts;
			_synonymList = Tags.CreatureSynonyms;
			_tags = _stringTagList.Keys.ToList();
			_synonyms = _synonymList.Keys.ToList();
		}

		_questionTags = new List<NGuid>();
		ManualTags = new List<NGuid>();
		ExcludedTags = new List<NGuid>();
		CustomTags = new List<CustomTag>();
		FinalTags = new List<NGuid>();
		ManualTagDeletions = new List<NGuid>();
		ExcludedTagDeletions = new List<NGuid>();
		CustomTagDeletions = new List<CustomTag>();
		AssetNames = new List<string>();
		InteractionCallback = interactionCallback;
		// Every question, followup and final suggestion reports interaction by setting
		// ShouldRunCallback, so a click is answered on a later pass rather than inside the draw.
		foreach (var kvp in _questions.QuestionList)
		{
			kvp.Value.InteractionCallback = HandleQuestionInteraction;
		}

		foreach (var kvp in _questions.FollowupQuestions)
		{
			kvp.Value.InteractionCallback = HandleQuestionInteraction;
		}

		foreach (var kvp in _questions.FinalSuggestions)
		{
			kvp.Value.InteractionCallback = HandleQuestionInteraction;
		}
	}

	public List<NGuid> ManualTags { get; private set; }
	public List<NGuid> ExcludedTags { get; private set; }
	public List<CustomTag> CustomTags { get; private set; }

	public List<NGuid> ManualTagDeletions { get; private set; }
	public List<NGuid> ExcludedTagDeletions { get; private set; }
	public List<CustomTag> CustomTagDeletions { get; private set; }

	public bool HasManualConflicts { get; private set; }

	private LanguageSelector _customTagLanguage = new LanguageSelector();

	/// <summary>
	/// Tags already applied by hand or by questions, deduplicated; search passes it as a blacklist
	/// so applied tags are not offered again.
	/// </summary>
	private List<NGuid> CurrentBlackList =>
		ManualTags.Concat(_questionTags)
			.Distinct().ToList();

	public List<NGuid> FinalTags { get; private set; }

	/// <summary>
	/// Copies another questionnaire only when its content kind matches, since question ids and tag
	/// lookups are loaded per kind.
	/// </summary>
	public void LoadFromQuestionnaire(TagQuestionnaire other)
	{
		if (ContentKind == other.ContentKind)
		{
			// ToArray then ToList gives this instance new lists, so later edits to one
			// questionnaire do not show up in the other.
			LoadDeserializedTags(other.ManualTags.ToArray(), other.ExcludedTags.ToArray(), other.CustomTags.ToArray());
			LoadConflicts(other.ConflictingAnswers, other.HasManualConflicts);

			// Question state is copied by a serialize/deserialize round trip. That relies on the
			// other instance's last Run having filled its drawn-question list, and it ends with
			// Run(false) here.
			DeserializeQuestions(other.SerializeQuestions());
		}
		else
		{
			Debug.LogWarning("Tried loading data from other questionnaire that has mismatched content kind!");
		}
	}

	public void LoadDeserializedTags(NGuid[] manualTags, NGuid[] excludedTags, CustomTag[] customTags)
	{
		ManualTags = manualTags.ToList();
		ExcludedTags = excludedTags.ToList();
		CustomTags = customTags.ToList();
	}

	public void LoadConflicts(List<NGuid> answers, bool hasManualConflicts)
	{
		ConflictingAnswers = answers;
		HasManualConflicts = hasManualConflicts;
	}

	/// <summary>
	/// Compares two serialized answer sets, where each inner list is a question id followed by its
	/// answers. Example: a = [[Q, A1]] and b = [[Q, A2]] yields conflicts [Q]. If both sets are
	/// non-empty, questions present on only one side are not reported.
	/// </summary>
	public static bool FindConflictingAnswers(List<List<NGuid>> a, List<List<NGuid>> b, out List<NGuid> conflicts)
	{
		conflicts = new List<NGuid>();

		if (a.Count == 0 && b.Count == 0)
		{
			return false;
		}

		// When one side has no answers at all, every answered question on the other side (id plus
		// at least one answer) counts as a conflict.
		if (a.Count == 0 && b.Count > 0)
		{
			conflicts = b.Where(x => x.Count > 1).Select(list => list[0]).ToList();
			return true;
		}

		if (a.Count > 0 && b.Count == 0)
		{
			conflicts = a.Where(x => x.Count > 1).Select(list => list[0]).ToList();
			return true;
		}

		// Each pair with the same question id is compared from index 1, so only the answers
		// matter, not the id itself.
		for (var i = 0; i < a.Count; i++)
		{
			for (var j = 0; j < b.Count; j++)
			{
				if (a[i][0] == b[j][0])
				{
					if (!ListEquals(a[i], b[j], 1))
					{
						conflicts.Add(a[i][0]);
					}
				}
			}
		}

		return conflicts.Count != 0;
	}

	/// <summary>
	/// Lists of different length never match; otherwise elements before startIndex are ignored.
	/// </summary>
	private static bool ListEquals(List<NGuid> a, List<NGuid> b, int startIndex)
	{
		if (a.Count != b.Count)
		{
			return false;
		}

		for (var i = startIndex; i < a.Count; i++)
		{
			if (!a[i].Equals(b[i]))
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Merges scores of suggestions that resolve to the same tags. It sums 1/score and returns
	/// max(1, 1/sum) truncated to int: scores 4 and 4 give 0.5, so 2; scores 2 and 2 give 1. Any
	/// score of zero or less makes the result 0.
	/// </summary>
	private int ScoreDuplicateSuggestions(List<Suggestion> suggestions, out bool hasTagMatch)
	{
		hasTagMatch = false;
		var score = 0f;
		for (var i = 0; i < suggestions.Count(); i++)
		{
			// An entry without a synonym came from a direct tag-text hit, which the caller prefers
			// over showing a synonym.
			if (string.IsNullOrEmpty(suggestions[i].Synonym))
			{
				hasTagMatch = true;
			}

			var suggestion = suggestions.ElementAt(i);
			if (suggestion.Score > 0)
			{
				score += 1f / suggestion.Score; 
			}
			else
			{
				score = 0;
				break;
			}
		}
		if (score > 0)
		{
			return (int)Math.Max(1f, 1/score);
		}

		return 0;
	}

	/// <summary>
	/// Tag hits and synonym hits that map to the same comma-joined tag ids collapse into one
	/// suggestion, and the merged result is sorted by ascending score.
	/// </summary>
	private Suggestion[] CombineSuggestions(List<Suggestion> tagSuggestions, List<Suggestion> synonymSuggestions)
	{
		var combined = new List<Suggestion>(tagSuggestions.Count + synonymSuggestions.Count);
		combined.AddRange(tagSuggestions);
		combined.AddRange(synonymSuggestions);

		var suggestions = combined.GroupBy(x => string.Join(",", x.Tags)).Select(
			(group, index) =>
			{
				if (group.Count() == 1)
				{
					return group.ElementAt(0);
				}

				var scoreReferenceList = group.ToList();
				// The sort runs ascending, so index 0 is the lowest-scored member, and its synonym
				// is used as the label when no direct tag hit exists.
				scoreReferenceList.Sort((a, b) => a.Score - b.Score);
				
				
				var score = ScoreDuplicateSuggestions(group.ToList(), out var hasTagMatch);

				var synonym = hasTagMatch ? null : scoreReferenceList[0].Synonym;
				
				return new Suggestion(group.ElementAt(0).Tags, score, synonym);
			}
		).ToList();
		// Ascending order matters because FindTagMatches keeps only the first nrMatches entries.
		suggestions.Sort((a,b) => a.Score - b.Score);

		return suggestions.ToArray();
	}

	/// <summary>
	/// Searches tag texts and synonym texts for wipTag, combines the hits, and returns at most
	/// nrMatches suggestions. Every blacklist id must exist in the tag list, or the lookup of its
	/// text throws.
	/// </summary>
	public Suggestion[] FindTagMatches(string wipTag, NGuid[] blacklist, int nrMatches, int maxStringDistance)
	{
		string[] blacklistTexts = blacklist.Select(x => _tagList[x].Text).ToArray();

		var potentialTags =
			TagUtils.FindPotentialTags(_tags, wipTag, blacklistTexts, nrMatches, maxStringDistance);
		
		var tagSuggestions = new List<Suggestion>(potentialTags.Length);
		foreach (var potential in potentialTags)
		{
			var (tagText, score) = potential;
			
			tagSuggestions.Add(Suggestion.FromTagText(_stringTagList, tagText, score));
		}

		var potentialSynonyms =
			TagUtils.FindPotentialTags(_synonyms, wipTag, null, nrMatches, maxStringDistance);
		var synonymSuggestions = new List<Suggestion>();
		foreach (var potential in potentialSynonyms)
		{
			var (tagText, score) = potential;
			
			var suggestion = Suggestion.FromSynonym(_synonymList, tagText, score);
			
			for (var i = 0; suggestion != null && i < suggestion.Tags.Length; i++)
			{
				if (blacklist.Contains(suggestion.Tags[i]))
				{
					suggestion = null;
					break;
				}
			}

			if(suggestion != null)
				synonymSuggestions.Add(suggestion);
		}

		var suggestions = CombineSuggestions(tagSuggestions, synonymSuggestions);

		// The result array is min(nrMatches, combined count) long. For example, 4 requested and 3
		// found gives 3.
		var results = new Suggestion[Math.Min(nrMatches, suggestions.Length)];
		for (var i = 0; i < results.Length; i++)
		{
			results[i] = suggestions[i];
		}
		
		return results;
	}

	private void DrawManualTagUi()
	{
		GUILayout.BeginVertical(EditorStyles.helpBox);
		if (HasManualConflicts)
		{
			GUILayout.BeginHorizontal();
			ToolkitStyles.InfoLabel("Some selected assets have differing manual, custom or excluded tags. Adding manual tags will add them to all assets in selection.");
			GUILayout.EndHorizontal();
		}
		ToolkitStyles.Heading("Manually Add Tags");
		
		GUILayout.Label("Manually add tags from our tag list that weren't covered by the questionnaire.",
			EditorStyles.wordWrappedMiniLabel);

		_currentTagSearchInput = ToolkitStyles.LabelTextField("Search", _currentTagSearchInput);

		const int searchColumns = 4;
		// Up to four live matches for the search text fill one row of four columns; 5 is passed as
		// the maximum string distance.
		var currentMatches = FindTagMatches(_currentTagSearchInput, CurrentBlackList.ToArray(), searchColumns, 5);
		DrawSuggestionList(currentMatches.ToList(), AddManualTag, searchColumns);
		DrawTagList(ManualTags, new GUIContent("X"), RemoveManualTag, 4);

		GUILayout.EndVertical();
	}

	public void AddManualTag(NGuid[] tags)
	{
		foreach (var tag in tags)
		{
			AddManualTag(tag);
		}
	}
	public void AddManualTag(NGuid tag)
	{
		AddManualTag(tag, true, true);
	}

	/// <summary>
	/// Adding a tag also removes it from ManualTagDeletions, so the two lists never both contain
	/// the tag after this call. Already-present tags change nothing and do not notify.
	/// </summary>
	private void AddManualTag(NGuid tag, bool clearInput, bool notify)
	{
		if (!ManualTags.Contains(tag))
		{
			ManualTags.Add(tag);

			if (clearInput)
			{
				GUI.FocusControl(null);
				_currentTagSearchInput = "";
			}
			
			ManualTagDeletions.RemoveAll(x => x.Equals(tag));
			if (notify)
			{
				ShouldRunCallback = true;
			}
		}
	}

	public void RemoveManualTag(NGuid[] tags)
	{
		foreach (var tag in tags)
		{
			RemoveManualTag(tag);
		}
	}

	private void RemoveManualTag(NGuid tag)
	{
		RemoveManualTag(tag, true);
	}
	/// <summary>
	/// Records the removal in ManualTagDeletions even when the tag was not in ManualTags; the
	/// Contains check keeps that list free of duplicates.
	/// </summary>
	private void RemoveManualTag(NGuid tag, bool notify)
	{
		ManualTags.Remove(tag);

		if (!ManualTagDeletions.Contains(tag))
		{
			ManualTagDeletions.Add(tag);
		}
		
		if (notify)
		{
			ShouldRunCallback = true;
		}
	}

	private string _currentTagSearchInput;

	private void DrawCustomTagUi()
	{
		GUILayout.BeginVertical(EditorStyles.helpBox);
		if (HasManualConflicts)
		{
			GUILayout.BeginHorizontal();
			ToolkitStyles.InfoLabel("Some selected assets have differing manual or custom tags. Adding custom tags will add them to all assets in selection.");
			GUILayout.EndHorizontal();
		}
		ToolkitStyles.Heading("Add Custom Tags");
		GUILayout.Label("Enter your own tags as free text here for any tags you might want, but we do not provide in our list.", EditorStyles.wordWrappedMiniLabel);

		GUILayout.BeginHorizontal();
		_currentCustomTagInput = ToolkitStyles.LabelTextField("Custom Tag", _currentCustomTagInput);
		var language = _customTagLanguage.Draw();
		// The Add button is disabled for empty input; GUI.enabled is restored right after so later
		// controls stay enabled.
		GUI.enabled = !string.IsNullOrEmpty(_currentCustomTagInput);
		if (ToolkitStyles.Button("Add"))
		{
			// Text that exactly matches a known tag is added as a manual tag instead of a custom
			// one, keeping list tags out of the custom list.
			if (_stringTagList.TryGetValue(_currentCustomTagInput, out var tagID))
			{
				AddManualTag(tagID, false, true);
				GUI.FocusControl(null);
				_currentCustomTagInput = "";
			}
			else
			{
				AddCustomTag(new CustomTag(_currentCustomTagInput, language));
			}
		}
		GUI.enabled = true;
		GUILayout.EndHorizontal();

		var currentMatches = FindTagMatches(_currentCustomTagInput, CurrentBlackList.ToArray(), 2, 5);
		DrawSuggestionList(currentMatches.ToList(), AddManualTagFromCustom, 4);
		
		DrawTagList(CustomTags, null, new GUIContent("X"), RemoveCustomTag, 5);

		GUILayout.EndVertical();
	}

	private string _currentCustomTagInput;

	private void AddManualTagFromCustom(NGuid[] tags)
	{
		foreach (var tag in tags)
		{
			AddManualTag(tags);
		}

		GUI.FocusControl(null);
		_currentCustomTagInput = "";
	}

	/// <summary>
	/// When the custom text is also a synonym, its mapped tags are added as manual tags without
	/// clearing input or notifying separately; the single ShouldRunCallback below covers both.
	/// </summary>
	private void AddCustomTag(CustomTag tag)
	{
		if (!CustomTags.Contains(tag))
		{
			CustomTags.Add(tag);
			GUI.FocusControl(null);
			_currentCustomTagInput = "";
			if (_synonymList.TryGetValue(tag.Text, out var synonyms))
			{
				for (var i = 0; i < synonyms.Length; i++)
				{
					AddManualTag(synonyms[i], false, false);
				}	
			}
			
			CustomTagDeletions.RemoveAll(x => x.Equals(tag));
			
			ShouldRunCallback = true;
		}
	}

	private void RemoveCustomTag(CustomTag tag)
	{
		CustomTags.Remove(tag);

		if (!CustomTagDeletions.Contains(tag))
		{
			CustomTagDeletions.Add(tag);
		}

		ShouldRunCallback = true;
	}

	/// <summary>
	/// Splits every asset name into lowercase space-separated words and searches each word for up
	/// to two matches. Returns an empty array when there are no names.
	/// </summary>
	private Suggestion[] FindNameSuggestions()
	{
		if (AssetNames == null || AssetNames.Count == 0)
		{
			return Array.Empty<Suggestion>();
		}

		var words = new List<string>();
		foreach (var name in AssetNames)
		{
			words.AddRange(name.ToLower().Split(" "));
		}

		var matches = new List<Suggestion>(); 
		for (var i = 0; i < words.Count; i++)
		{
			matches.AddRange(FindTagMatches(words[i], CurrentBlackList.ToArray(), 2, 5));
		}

		return matches.Distinct().ToArray();
	}
	
	/// <summary>
	/// Returns the indices reported by each question's CheckPrepopulate for the given suggestions,
	/// without changing answers.
	/// </summary>
	public List<int> CanPrepopulate(Suggestion[] suggestions)
	{
		var suggestionTags = suggestions.Select(x => x.Tags).ToArray();
		
		List<NGuid> triggeredQuestions = new List<NGuid>();
		var prepopulated = new List<int>();
		
		// Followups are checked first so their ids can be passed to the top-level questions, which
		// then see which followups the suggestions would trigger.
		for (var i = 0; i < _questions.FollowupQuestions.Count; i++)
		{
			var questionUnit = _questions.FollowupQuestions.ElementAt(i).Value;
			var temp = questionUnit.CheckPrepopulate(suggestionTags, new NGuid[]{});
			if (temp != null && temp.Count > 0)
			{
				triggeredQuestions.Add(questionUnit.Id);
				prepopulated = prepopulated.Concat(temp).ToList();
			}
		}
		for (var i = 0; i < _questions.QuestionList.Count; i++)
		{
			var questionUnit = _questions.QuestionList.ElementAt(i).Value;
			var temp = questionUnit.CheckPrepopulate(suggestionTags, triggeredQuestions.ToArray());
			if (temp != null && temp.Count > 0)
			{
				prepopulated = prepopulated.Concat(temp).ToList();
			}
		}

		return prepopulated;
	}
	
	/// <summary>
	/// Applies the same followups-then-questions order as CanPrepopulate, but for one suggestion's
	/// tag set and actually changing answers. It notifies only if some question changed.
	/// </summary>
	public void Prepopulate(NGuid[] tag)
	{
		var suggestionTags = new[]{tag};
		
		List<NGuid> triggeredQuestions = new List<NGuid>();
		var prepopulated = false;
		
		for (var i = 0; i < _questions.FollowupQuestions.Count; i++)
		{
			var questionUnit = _questions.FollowupQuestions.ElementAt(i).Value;
			if (questionUnit.Prepopulate(suggestionTags, new NGuid[]{}))
			{
				prepopulated = true;
				triggeredQuestions.Add(questionUnit.Id);
			}
		}
		for (var i = 0; i < _questions.QuestionList.Count; i++)
		{
			var questionUnit = _questions.QuestionList.ElementAt(i).Value;
			prepopulated |= questionUnit.Prepopulate(suggestionTags, triggeredQuestions.ToArray());
		}
		

		if (prepopulated)
		{
			ShouldRunCallback = true;
		}
	}

	public Action InteractionCallback;

	/// <summary>
	/// Wired into every question in the constructor; it only raises the flag, and
	/// InteractionCallback is not invoked here.
	/// </summary>
	private void HandleQuestionInteraction()
	{
		ShouldRunCallback = true;
	}
	
	public bool ShouldRunCallback;

	private GUIStyle _slicedBoxStyle;
	/// <summary>
	/// Builds the separator style once and caches it. If the texture does not load, nothing is
	/// drawn and loading is retried on the next call.
	/// </summary>
	private void DrawHeader()
	{
		if (_slicedBoxStyle == null)
		{
			var backgroundTexture =
				AssetDatabase.LoadAssetAtPath<Texture2D>(
					"Packages/com.lansarex.bouncepackages/Editor/BounceQuestionnaire/separator.png");

			if (backgroundTexture != null)
			{
				_slicedBoxStyle = new GUIStyle
				{
					stretchWidth = true,
					normal = { background = backgroundTexture, },
					border = new RectOffset(90, 90, 0, 0),
					margin = new RectOffset(5, 5, 0, 0),
				};
			}
			else
			{
				return;
			}
		}
		
		EditorGUILayout.BeginVertical(_slicedBoxStyle);
		EditorGUILayout.Space(18f);
		EditorGUILayout.EndVertical();
	}

	/// <summary>
	/// Rebuilds _drawnQuestions from scratch. Each top-level question whose conditions hold for
	/// currentTags is added, followed directly by its applicable followups, which are marked
	/// IsFollowup. With pretendDraw no GUI is emitted, but the list is still built.
	/// </summary>
	private void DrawQuestions(NGuid[] currentTags, bool pretendDraw)
	{
		_drawnQuestions.Clear();
		var suggestions = FindNameSuggestions();
		// The asset-name suggestion question is recreated every call with a fixed id and is never
		// added to _drawnQuestions, so it is never serialized.
		var nameSuggestionQuestion = new SuggestionSelectionQuestion(new NGuid("ed5c4b99-bb00-4fe9-b22e-d7c7039e4291"), "Based on the asset name, we have these tag suggestions:",
			null, suggestions,
			this, null);
		if (suggestions.Length != 0 && !pretendDraw)
		{
			nameSuggestionQuestion.DrawQuestion(ConflictingAnswers.Contains(nameSuggestionQuestion.Id));	
		}
		for (int i = 0; i < _questions.QuestionList.Count; i++)
		{
			var questionUnit = _questions.QuestionList.ElementAt(i).Value;
			if (questionUnit.EvaluateConditions(currentTags) && !_drawnQuestions.Contains(questionUnit.Id))
			{
				_drawnQuestions.Add(questionUnit.Id);
				if (!pretendDraw)
				{
					questionUnit.DrawQuestion(ConflictingAnswers.Contains(questionUnit.Id));	
				}

				if (questionUnit is OptionsQuestion optionsQuestionUnit)
				{
					var followups = optionsQuestionUnit.GetFollowups();
					for (int t = 0; t < followups.Length; t++)
					{
						// Indexing FollowupQuestions throws if an options question names a
						// followup id that was not loaded.
						if (_questions.FollowupQuestions[followups[t]].EvaluateConditions(currentTags) && 
						    !_drawnQuestions.Contains(followups[t]))
						{
							_drawnQuestions.Add(followups[t]);
							_questions.FollowupQuestions[followups[t]].IsFollowup = true;
							if (!pretendDraw)
							{
								_questions.FollowupQuestions[followups[t]].DrawQuestion(ConflictingAnswers.Contains(followups[t]));	
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns every final suggestion whose conditions hold for currentTags. They are added to
	/// _drawnQuestions only when actually drawn, not during a pretend pass.
	/// </summary>
	private List<NGuid> DrawFinalSuggestionQuestions(NGuid[] currentTags, bool pretendDraw)
	{
		List<NGuid> found = new List<NGuid>();
		for (int i = 0; i < _questions.FinalSuggestions.Count; i++)
		{
			var question = _questions.FinalSuggestions.ElementAt(i).Value;
			if (question.EvaluateConditions(currentTags))
			{
				found.Add(question.Id);
			}
		}
		
		if (found.Count > 0 && !pretendDraw)
		{
			GUILayout.BeginVertical(EditorStyles.helpBox);
			ToolkitStyles.Heading("Based on your answers, here are some tag suggestions that could fit.");
			for (int i = 0; i < found.Count; i++)
			{
				_drawnQuestions.Add(found[i]);
				FindQuestion(found[i]).DrawQuestionFrameless(ConflictingAnswers.Contains(found[i]));
				GUILayout.Space(10);
			}
			GUILayout.EndVertical();
		}

		return found;
	}

	/// <summary>
	/// With shouldDraw false, the same tag computation runs silently; deserialization and reset use
	/// this to refresh FinalTags.
	/// </summary>
	public void Run(bool shouldDraw = true)
	{
		if (shouldDraw)
		{
			_scrollPos = GUILayout.BeginScrollView(_scrollPos, false, false);

			DrawHeader();
		}

		// Conditions are checked against FinalTags from the previous pass, so tags from a new
		// answer can enable further questions only on the next Run.
		DrawQuestions(FinalTags.ToArray(), !shouldDraw);
		var questionTags = GetTags(_drawnQuestions);
		// Exclusions are removed before expansion, and ExpandTag skips them again, so an excluded
		// tag cannot come back as a related tag.
		questionTags = questionTags.Except(ExcludedTags).ToList();
		questionTags = ExpandTags(questionTags, _tagList);
		// Final suggestions are evaluated on the expanded question tags, not on manual tags.
		var finalSuggestions = DrawFinalSuggestionQuestions(questionTags.ToArray(), !shouldDraw);
		var showQuestionTags = GetTags(finalSuggestions);
		showQuestionTags = ExpandTags(showQuestionTags, _tagList);

		// _questionTags is refreshed before the manual and custom UI draw, so their blacklist and
		// "M" prefixes reflect this pass.
		_questionTags.Clear();
		_questionTags.AddRange(questionTags);
		_questionTags.AddRange(showQuestionTags);

		if (shouldDraw)
		{
			DrawManualTagUi();
			DrawCustomTagUi();
		}

		// FinalTags is the deduplicated union of question tags and expanded manual tags; custom
		// tags are kept separately.
		var manualTags = ExpandTags(ManualTags, _tagList);
		
		var combinedTags = new List<NGuid>(_questionTags.Count + manualTags.Count);
		combinedTags.AddRange(_questionTags);
		combinedTags.AddRange(manualTags);
		FinalTags = combinedTags.Distinct().ToList();

		if (shouldDraw)
		{
			GUILayout.EndScrollView();
		}
	}

	/// <summary>
	/// Lays out one chip per suggestion, starting a new row every columns items. With 4 columns and
	/// 6 suggestions, rows break at indices 0 and 4, giving rows of 4 and 2. A label reads "synonym
	/// &gt; tag1, tag2", or just the tags when there is no synonym.
	/// </summary>
	public void DrawSuggestionList(List<Suggestion> suggestions, Action<NGuid[]> callback, int columns)
	{
		GUILayout.BeginHorizontal();
		for (var i = 0; i < suggestions.Count; i++)
		{
			// At index 0 this closes the initially opened empty row, so the first chip starts a
			// fresh row.
			if (i % columns == 0)
			{
				GUILayout.FlexibleSpace();
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}

			var suggestion = suggestions[i];

			var tagTexts = new List<string>();
			for (var j = 0; j < suggestion.Tags.Length; j++)
			{
				tagTexts.Add(_tagList[suggestion.Tags[j]].Text);
			}

			var tagsText = string.Join(", ", tagTexts);
			var synomymText = string.IsNullOrEmpty(suggestion.Synonym) ? tagsText : suggestion.Synonym + " > " + tagsText;

			new TagChip( 
				suggestions[i].Tags,
				_tagList,
				new GUIContent(synomymText),
				null, 
				callback).DrawAsButton();
		}
		GUILayout.FlexibleSpace();
		GUILayout.EndHorizontal();
	}

	private static void DrawTagList(List<CustomTag> tags, GUIContent prefix, GUIContent buttonContent, Action<CustomTag> callback, int columns, bool drawAsButton = false)
	{
		var chips = new List<CustomChip>(tags.Count);
		for (var i = 0; i < tags.Count; i++)
		{
			if (drawAsButton)
			{
				chips.Add(new CustomChip(tags[i], 	 new GUIContent(tags[i].Text), prefix, callback));
			}
			else
			{
				chips.Add(new CustomChip(tags[i], 	 buttonContent, prefix, callback));
			}
		}
		Chip.DrawChipList(chips, columns, drawAsButton);
	}

	private void DrawTagList(List<NGuid> tags, GUIContent buttonContent, Action<NGuid[]> callback, int columns, bool drawAsButton = false)
	{
		var chips = new List<TagChip>(tags.Count);
		for (var i = 0; i < tags.Count; i++)
		{
			GUIContent prefix = null;
			// "M" marks tags present only because the user added them by hand; tags also produced
			// by questions get no prefix.
			if (ManualTags.Contains(tags[i]) && !_questionTags.Contains(tags[i]))
			{
				prefix = new GUIContent("M", "Tag added manually");
			}
			
			if (drawAsButton)
			{
				chips.Add(new TagChip(new[] { tags[i] }, _tagList, 		 
					new GUIContent(_tagList[tags[i]].Text),
					prefix, callback));
			}
			else
			{
				chips.Add(new TagChip(new []{tags[i]}, 	 _tagList, 		 buttonContent, prefix, callback));
			}
		}
		Chip.DrawChipList(chips, columns, drawAsButton);
	}

	/// <summary>
	/// Draws final and custom tags read-only and returns their combined count, even when nothing
	/// was drawn.
	/// </summary>
	public int DrawAllTags()
	{
		if (FinalTags.Count + CustomTags.Count > 0)
		{
			GUILayout.Label("Current Tags:", ToolkitStyles.skin.label);
			GUILayout.BeginVertical();
			DrawTagList(FinalTags, 	 null, null, 5);
			DrawTagList(CustomTags, new GUIContent("C", "Custom created Tag"), null, null, 5);
			GUILayout.EndVertical();
		}

		return FinalTags.Count + CustomTags.Count;
	}

	/// <summary>
	/// Draws final, excluded and custom tags with their remove or exclude actions, plus clipboard
	/// copy and import. It returns only the FinalTags count.
	/// </summary>
	public int DrawTags()
	{
		// This number represents an empty row of default sized buttons.
		const int emptyHight = 33;
		
		GUILayout.BeginVertical(EditorStyles.helpBox);
		
		GUILayout.BeginHorizontal();
		GUILayout.Label("Tags:");
		GUILayout.FlexibleSpace();
		if (ToolkitStyles.Button("Copy Questionnaire Data", GUILayout.ExpandWidth(false)))
		{
			EditorGUIUtility.systemCopyBuffer = StringSerializeQuestionnaire();
		}
		if (ToolkitStyles.Button("Import From Clipboard", GUILayout.ExpandWidth(false)))
		{
			StringDeserializeQuestionnaire(EditorGUIUtility.systemCopyBuffer);
		}
		GUILayout.EndHorizontal();
		if (FinalTags.Count > 0)
		{
			DrawTagList(FinalTags,   new GUIContent("X", "Exclude Tag"), AddTagExclusion, 5);
		}
		else
		{
			// An empty list reserves the height of one chip row so the layout does not jump when a
			// list becomes empty.
			GUILayout.Space(emptyHight);
		}
		
		if (HasManualConflicts)
		{
			GUILayout.BeginHorizontal();
			ToolkitStyles.InfoLabel("Some selected assets have differing manual, custom or excluded tags. Excluding any will exclude them from all assets in selection.");
			GUILayout.EndHorizontal();
		}
		GUILayout.Label("Excluded Tags:");
		if (ExcludedTags.Count > 0)
		{
			DrawTagList(ExcludedTags, new GUIContent("+", "Remove Tag Exclusion"), RemoveTagExclusion, 5);
		}
		else
		{
			GUILayout.Space(emptyHight);
		}

		GUILayout.Label("Custom Tags:");
		if (CustomTags.Count > 0)
		{
			DrawTagList(CustomTags, null, new GUIContent("X", "Remove Custom Tag"), RemoveCustomTag, 5);
		}
		else
		{
			GUILayout.Space(emptyHight);
		}
		GUILayout.EndVertical();

		return FinalTags.Count;
	}

	/// <summary>
	/// Looks up an id in top-level questions, then followups, then final suggestions, returning
	/// null if none has it.
	/// </summary>
	private Question FindQuestion(NGuid id)
	{
		if (_questions.QuestionList.TryGetValue(id, out var question))
		{
			return question;
		}

		if (_questions.FollowupQuestions.TryGetValue(id, out question))
		{
			return question;
		}

		if (_questions.FinalSuggestions.TryGetValue(id, out question))
		{
			return question;
		}

		return null;
	}

	/// <summary>
	/// Checks only top-level options questions. It returns the followup ids of the first option
	/// with answerId, or an empty array when the question, option or followups are missing.
	/// </summary>
	public NGuid[] HasFollowup(NGuid questionId, NGuid answerId)
	{
		if (_questions.QuestionList.TryGetValue(questionId, out var question))
		{
			if (question is OptionsQuestion optionsQuestionUnit)
			{
				var found = optionsQuestionUnit.Options
					.Where(o => o.Id.Equals(answerId)).ToList();
				if (found.Count > 0)
				{
					return found[0].Followups ?? Array.Empty<NGuid>();
				}
			}
		}

		return Array.Empty<NGuid>();
	}
	
	/// <summary>
	/// Returns tag plus, recursively, its related tags. An excluded tag contributes nothing, and
	/// neither do tags reachable only through it. Unknown ids log a warning and contribute nothing.
	/// </summary>
	private List<NGuid> ExpandTag(NGuid tag, Dictionary<NGuid, TagData> tagList)
	{
		var outList = new List<NGuid>();
		if (tagList.TryGetValue(tag, out var addM))
		{
			if (ExcludedTags.Contains(tag))
			{
				return outList; 
			}
			
			outList.Add(tag);
			for (var j = 0; j < addM.RelatedTags.Count(); j++)
			{
				outList.AddRange(ExpandTag(addM.RelatedTags[j], tagList));
			}
		}
		else
		{
			Debug.LogWarning("Tried expanding a tag that doesn't exist in the given tag list: " + tag);
		}

		return outList;
	}

	private List<NGuid> ExpandTags(List<NGuid> tags, Dictionary<NGuid, TagData> tagList)
	{
		var allTags = new List<NGuid>();
		for (var i = 0; i < tags.Count; i++)
		{
			allTags.AddRange(ExpandTag(tags[i], tagList));
		}

		return allTags.Distinct().ToList();
	}

	/// <summary>
	/// Collects the tags of the given questions. Every id must resolve through FindQuestion, and a
	/// null tag result is skipped.
	/// </summary>
	private List<NGuid> GetTags(List<NGuid> questions)
	{
		var allTags = new List<NGuid>();
		for (var i = 0; i < questions.Count; i++)
		{
			var questionUnit = FindQuestion(questions[i]);
			var tags = questionUnit.GetTags();

			if (tags != null)
			{
				allTags.AddRange(tags);
			}
		}

		return allTags;
	}
	
	private void AddTagExclusion(NGuid[] ids)
	{
		foreach (var id in ids)
		{
			AddTagExclusion(id);
		}
	}
	/// <summary>
	/// Excluding a tag that was added by hand only removes it from ManualTags, recorded as a manual
	/// deletion. Other tags go into ExcludedTags. Either way the flag is raised.
	/// </summary>
	public void AddTagExclusion(NGuid id)
	{
		if (ManualTags.Contains(id))
		{
			RemoveManualTag(id, false);
		}
		else if (!ExcludedTags.Contains(id))
		{
			ExcludedTags.Add(id);
			
			// If previously excluded, then it is not deleted anymore.
			ExcludedTagDeletions.RemoveAll(x => x.Equals(id));
		}
			
		ShouldRunCallback = true;
	}
	
	private void RemoveTagExclusion(NGuid[] ids)
	{
		foreach (var id in ids)
		{
			RemoveTagExclusion(id);
		}
	}
	
	/// <summary>
	/// Mirrors AddTagExclusion's bookkeeping: the id is recorded in ExcludedTagDeletions, without
	/// duplicates.
	/// </summary>
	private void RemoveTagExclusion(NGuid id)
	{
		ExcludedTags.Remove(id);

		if (!ExcludedTagDeletions.Contains(id))
		{
			ExcludedTagDeletions.Add(id);
		}
		
		ShouldRunCallback = true;
	}
	
	/// <summary>
	/// Produces JSON through QuestionnaireData, with every NGuid converted to its
	/// SerializedNGuidStr form.
	/// </summary>
	private string StringSerializeQuestionnaire()
	{
		var data = new QuestionnaireData
		{
			Questions = new List<QuestionnaireData.AnswerEntry>(SerializeQuestions().Select(
				q => new QuestionnaireData.AnswerEntry(q.Select(a => (SerializedNGuidStr)a).ToList()))),
			ManualTags = new List<SerializedNGuidStr>(ManualTags.Select(m => (SerializedNGuidStr)m)),
			ExcludedTags = new List<SerializedNGuidStr>(ExcludedTags.Select(e => (SerializedNGuidStr)e)),
			CustomTags = CustomTags
		};
		
		return JsonUtility.ToJson(data);
	}

	/// <summary>
	/// Replaces manual, excluded and custom tags with the imported ones, leaving the deletion lists
	/// as they were. Questions are reset and reapplied, and the callback runs only after the silent
	/// Run inside DeserializeQuestions.
	/// </summary>
	private void StringDeserializeQuestionnaire(string json)
	{
		var data = JsonUtility.FromJson<QuestionnaireData>(json);

		ManualTags = new List<NGuid>(data.ManualTags.Select(m => (NGuid)m));
		ExcludedTags = new List<NGuid>(data.ExcludedTags.Select(e => (NGuid)e));
		CustomTags = data.CustomTags;

		DeserializeQuestions(data.Questions.Select(q => q.Answers.Select(a => (NGuid) a).ToList()).ToList());
		
		InteractionCallback?.Invoke();
	}

	/// <summary>
	/// Emits one id-first answer list per drawn question that returns one. It then appends every
	/// final suggestion's list, whether or not that suggestion was drawn.
	/// </summary>
	public List<List<NGuid>> SerializeQuestions()
	{
		var output = new List<List<NGuid>>();

		for (var i = 0; i < _drawnQuestions.Count; i++)
		{
			var id = _drawnQuestions[i];
			if (_questions.QuestionList.TryGetValue(id, out var question))
			{
				var potentialHits = question.SerializeQuestion();
				if (potentialHits != null)
				{
					output.Add(potentialHits);
				}
			}
			else if (_questions.FollowupQuestions.TryGetValue(id, out var questionFollowup))
			{
				var potentialHits = questionFollowup.SerializeQuestion();
				if (potentialHits != null)
				{
					output.Add(potentialHits);
				}
			}
			else if (_questions.FinalSuggestions.TryGetValue(id, out var questionWip))
			{
				var potentialHits = questionWip.SerializeQuestion();
				if (potentialHits != null)
				{
					output.Add(potentialHits);
				}
			}
		}
		
		for (var i = 0; i < _questions.FinalSuggestions.Count; i++)
		{
			var potentialHits = _questions.FinalSuggestions.ElementAt(i).Value.SerializeQuestion();
			if (potentialHits != null)
			{
				output.Add(potentialHits);
			}
		}
		
		return output;
	}

	/// <summary>
	/// Resets all questions first, so questions absent from data end up unanswered, then applies
	/// each entry to the question named by its first element. It finishes with Run(false) to
	/// recompute tags.
	/// </summary>
	public void DeserializeQuestions(List<List<NGuid>> data)
	{
		ResetQuestions();
		for (var i = 0; i < data.Count; i++)
		{
			for (var j = 0; j < data[i].Count; j++)
			{
				// Index 0 is the question id, so an entry holding only an id triggers no
				// deserialize call.
				if(j == 0) continue;
				var id = data[i][0];
				if (_questions.QuestionList.TryGetValue(id, out var question))
				{
					question.DeserializeQuestion(data[i]);
				}
				else if (_questions.FollowupQuestions.TryGetValue(id, out var questionFollowup))
				{
					questionFollowup.DeserializeQuestion(data[i]);
				}
				else if (_questions.FinalSuggestions.TryGetValue(id, out var questionWip))
				{
					questionWip.DeserializeQuestion(data[i]);
				}
			}
		}
		
		Run(false);
	}
	
	/// <summary>
	/// Feeds each question a list holding just its own id, the same shape an unanswered entry has
	/// in the serialized form.
	/// </summary>
	private void ResetQuestions()
	{
		for (int i = 0; i < _questions.QuestionList.Count; i++)
		{
			var question = _questions.QuestionList.ElementAt(i).Value;
			question.DeserializeQuestion(new List<NGuid>{question.Id});
		}
		for (int i = 0; i < _questions.FollowupQuestions.Count; i++)
		{
			var question = _questions.FollowupQuestions.ElementAt(i).Value;
			question.DeserializeQuestion(new List<NGuid>{question.Id});
		}
		for (int i = 0; i < _questions.FinalSuggestions.Count; i++)
		{
			var question = _questions.FinalSuggestions.ElementAt(i).Value;
			question.DeserializeQuestion(new List<NGuid>{question.Id});
		}
	}

	/// <summary>
	/// Clears answers and the manual, custom and excluded lists, but not the deletion lists or
	/// conflicts. It then recomputes tags silently.
	/// </summary>
	public void ResetQuestionnaire()
	{
		ResetQuestions();
		
		ManualTags.Clear();
		CustomTags.Clear();
		ExcludedTags.Clear();
		
		Run(false);
	}

	/// <summary>
	/// Three dropdowns pick a language, an optional region and an optional script. Any change
	/// rebuilds the LanguageDesignator returned by Draw.
	/// </summary>
	private class LanguageSelector
	{
		private bool _newHasRegion;
		private Iso3166_1.CodesAlpha2 _newRegion;
		private bool _newHasScript;
		private Iso15924.Codes _newScript;

		private LanguageDesignator _language = new LanguageDesignator((Iso631.Set1)40);
		private Iso631.Set1 _newLanguage = (Iso631.Set1)40;

		/// <summary>
		/// Picks the constructor matching which optional parts are set, so an unset region or
		/// script is left out rather than passed as a default value.
		/// </summary>
		private void CreateNewLanguageDesignator()
		{
			LanguageDesignator language;
			if (_newHasRegion && _newHasScript)
			{
				language = new LanguageDesignator(_newLanguage, _newRegion, _newScript);
			}
			else if (_newHasRegion)
			{
				language = new LanguageDesignator(_newLanguage, _newRegion);
			}
			else if (_newHasScript)
			{
				language = new LanguageDesignator(_newLanguage, _newScript);
			}
			else
			{
				language = new LanguageDesignator(_newLanguage);
			}

			_language = language;
		}

		/// <summary>
		/// Dropdowns are shown only when the current designator yields its triplet. Otherwise
		/// nothing is drawn and the stored designator is returned unchanged.
		/// </summary>
		public LanguageDesignator Draw()
		{
			if (_language.TryGetIsoTriplet(out var language, out var hasRegion, out var region, out var hasScript, out var script))
			{
				GUILayout.BeginHorizontal();
				ToolkitStyles.Dropdown(Enum.GetNames(typeof(Iso631.Set1)), (int)language, obj =>
				{
					_newLanguage = (Iso631.Set1)(int)obj;
					CreateNewLanguageDesignator();
				}, GUILayout.ExpandWidth(false));

				var regionNames = Enum.GetNames(typeof(Iso3166_1.CodesAlpha2));
				// Index 0 is "Unset", so enum value v appears at index v + 1. For example, region
				// value 5 shows at index 6, and picking index 6 stores value 5.
				var regionOptions = new string[regionNames.Length + 1];
				regionOptions[0] = "Unset";
				Array.Copy(regionNames, 0, regionOptions, 1, regionNames.Length);
				ToolkitStyles.Dropdown(regionOptions, hasRegion ? (int)region + 1 : 0, obj =>
				{
					var index = (int)obj;
					if (index != 0)
					{
						_newRegion = (Iso3166_1.CodesAlpha2)(index - 1);
						_newHasRegion = true;
					}
					else
					{
						_newHasRegion = false;
					}
					CreateNewLanguageDesignator();
				}, GUILayout.ExpandWidth(false));

				var scriptNames = Enum.GetNames(typeof(Iso15924.Codes));
				var scriptOptions = new string[scriptNames.Length + 1];
				scriptOptions[0] = "Unset";
				Array.Copy(scriptNames, 0, scriptOptions, 1, scriptNames.Length);
				ToolkitStyles.Dropdown(scriptOptions, hasScript ? (int)script + 1 : 0, obj =>
				{
					var index = (int)obj;
					if (index != 0)
					{
						_newScript = (Iso15924.Codes)(index - 1);
						_newHasScript = true;
					}
					else
					{
						_newHasScript = false;
					}
					CreateNewLanguageDesignator();
				}, GUILayout.ExpandWidth(false));
				GUILayout.EndHorizontal();
			}

			return _language;
		}
	}

	/// <summary>
	/// One search result: the tag ids it applies, its ranking score where lower sorts first, and
	/// the synonym it matched, or null for a direct tag-text hit.
	/// </summary>
	public class Suggestion
	{
		public NGuid[] Tags;
		public int Score;
		public string Synonym;

		/// <summary>
		/// Returns null when the text is not a known tag.
		/// </summary>
		public static Suggestion FromTagText(Dictionary<string, NGuid> stringTagList, string tagText, int score)
		{
			if (stringTagList.TryGetValue(tagText, out var id))
			{
				return new Suggestion(id, score, null);
			}

			return null;
		}

		/// <summary>
		/// Returns null when the text is not a known synonym; otherwise it carries all tags the
		/// synonym maps to.
		/// </summary>
		public static Suggestion FromSynonym(Dictionary<string, BList<NGuid>> synonymList, string synonym, int score)
		{
			if (synonymList.TryGetValue(synonym, out var ids))
			{
				return new Suggestion(ids.ToArray(), score, synonym);
			}
			
			return null;
		}

		public Suggestion(NGuid tag, int score, string synonym)
		{
			this.Tags = new [] { tag };
			this.Score = score;		
			this.Synonym = synonym;
		}
		public Suggestion(NGuid[] tags, int score, string synonym)
		{
			this.Tags = tags;
			this.Score = score;		
			this.Synonym = synonym;
		}
	}

	/// <summary>
	/// JSON shape used by the clipboard copy and import, with ids stored as SerializedNGuidStr.
	/// </summary>
	[Serializable]
	public class QuestionnaireData
	{
		public List<AnswerEntry> Questions;
		public List<SerializedNGuidStr> ManualTags;
		public List<SerializedNGuidStr> ExcludedTags;
		public List<CustomTag> CustomTags;
		
		/// <summary>
		/// Wraps each question's id-first answer list, since JsonUtility cannot serialize a list of
		/// lists directly.
		/// </summary>
		[Serializable]
		public class AnswerEntry
		{
			public List<SerializedNGuidStr> Answers = new List<SerializedNGuidStr>();

			public AnswerEntry()
			{
				Answers = new List<SerializedNGuidStr>();
			}
			public AnswerEntry(List<SerializedNGuidStr> answers)
			{
				Answers = answers;
			}
		}
		
	}
}

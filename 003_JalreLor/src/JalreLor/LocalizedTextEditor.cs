/*
 * Draws an inspector for TextMeshPro text components that can be localized. It shows a toggle; for
 * localized components it adds the entry id, an editable translation context and, in play mode, a
 * button that applies the stored translation. Then come a prefab-override check and a
 * TextParameters field, followed by the standard TextMeshPro panel. Each change is recorded with
 * Undo before it is written to the component.
 */
using TMPro.EditorUtilities;
using UnityEditor;
using TMPro;
using Bounce;
using UnityEngine;
using Bounce.Unmanaged;
using Bounce.ManagedCollections;

namespace JalreLor
{
	public class LocalizedTextEditor<T> : TMP_EditorPanelUI where T : TMP_Text, ILocalizedText<T>
	{
		/// <summary>
		/// Casts the editor target; the generic constraint lets the same code reach both the
		/// TMP_Text members and the ILocalizedText ones.
		/// </summary>
		private T Inspected { get { return (T)target; } }

		public override void OnInspectorGUI()
		{
			var shouldBeLocalized = EditorGUILayout.Toggle("Should be localized", Inspected.ShouldBeLocalized);
			if (shouldBeLocalized != Inspected.ShouldBeLocalized)
			{
				Undo.RecordObject(Inspected, string.Format("Changed 'Should be localized' to {0}", shouldBeLocalized));
				Inspected.ShouldBeLocalized = shouldBeLocalized;
			}

			if (Inspected.ShouldBeLocalized == true)
			{
				// The shared buffer is cleared first because ExtractEntries adds to it, and the
				// assertion requires exactly one entry from the component.
				_temp.Clear();
				Inspected.ExtractEntries(_temp);
				BDebug.AssertHard(_temp.Length == 1);
				var entry = _temp[0];

				GUILayout.Label("Localization Id: " + entry.Id);

				GUILayout.Label("Context for translation");
				string context = EditorGUILayout.TextArea(entry.Context);
				// The button appears only while the stored context is blank; pressing it replaces
				// whatever was typed with the hierarchy path.
				if (string.IsNullOrWhiteSpace(entry.Context) && GUILayout.Button("Set default context"))
					context = Path(Inspected.gameObject);
				if (context != entry.Context)
				{
					Undo.RecordObject(Inspected, "Changed context of UiText");
					Inspected.Context = context;
					// If the context was empty before, it's likely the ids are also default.
					NGuid oldId = entry.Id;
					if (oldId.Equals(default(NGuid)))
                        Inspected.SetNewIds();
				}

				if (Application.isPlaying)
				{
					if (GUILayout.Button("Prod") && LanguageManager.TryGetTranslationFor(entry.Id, out var text))
						Inspected.text = text;
				}
			}

			// Non-null only for prefab instances with overrides; m_text overridden with nothing
			// under _id. means new text still carries the prefab's ids, so a button offers fresh
			// ones.
			var mods = PrefabUtility.GetPropertyModifications(Inspected);
			if (mods != null)
			{
				if (Inspected.ShouldBeLocalized)
				{
					int indexText = System.Array.FindIndex(mods, propMod => propMod.propertyPath == "m_text");
					int indexId = System.Array.FindIndex(mods, propMod => propMod.propertyPath.StartsWith("_id."));
					if (indexText != -1 && indexId == -1)
					{
						if (GUILayout.Button("Text changed, create new entry"))
						{
							Undo.RecordObject(Inspected, "Generated localize entry");
							Inspected.SetNewIds();
						}
					}
				}
			}

			GUILayout.Space(10f);
			TextParameters newParams = EditorGUILayout.ObjectField("Text Parameters", Inspected.TextParameters, typeof(TextParameters), false) as TextParameters;
			if (newParams != Inspected.TextParameters)
			{
				Undo.RecordObject(Inspected, "Changed TextParameters");
				Inspected.TextParameters = newParams;
			}
			base.OnInspectorGUI();
		}

		/// <summary>
		/// Prepends each ancestor's name, so an object Label under Canvas/Panel gives
		/// Canvas/Panel/Label.
		/// </summary>
		private static string Path(GameObject obj)
		{
			string sofar = obj.name;
			for (var it = obj.transform.parent; it != null; it = it.parent)
				sofar = it.name + "/" + sofar;
			return sofar;
		}

		/// <summary>
		/// Static scratch list, one per closed editor type, reused on every redraw.
		/// </summary>
		private static readonly BList<Entry> _temp = new BList<Entry>(10);
	}
}

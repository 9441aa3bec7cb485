/*
 * Draws the UiDropdown inspector on top of DropdownEditor, in the same order as the generic
 * localized-text editor. It shows the localization toggle, then the entry id and translation
 * context, a prefab-override check and a TextParameters field, and finally the base dropdown
 * inspector. Unlike that editor it offers no play-mode translation button. Each change goes
 * through Undo before the component is written.
 */
using TMPro;
using UnityEditor;
using TMPro.EditorUtilities;
using Bounce;
using UnityEngine;
using Bounce.Unmanaged;
using Bounce.ManagedCollections;

namespace JalreLor
{
	[CustomEditor(typeof(UiDropdown))]
	public class UiDropdownEditor : DropdownEditor
	{
		private UiDropdown Inspected { get { return (UiDropdown)target; } }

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
				// ExtractEntries appends to the shared buffer, so it is cleared first; the
				// assertion demands exactly one entry.
				_temp.Clear();
				Inspected.ExtractEntries(_temp);
				BDebug.AssertHard(_temp.Length == 1);
				var entry = _temp[0];

				GUILayout.Label("Localization Id: " + entry.Id);

				GUILayout.Label("Context for translation");
				string context = EditorGUILayout.TextArea(entry.Context);
				// Only a blank stored context shows this button, which overrides the typed text
				// with the hierarchy path.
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
			}

			// Returns null unless the dropdown is a prefab instance with overrides; an overridden
			// m_text without any _id. override means the ids still match the prefab.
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
		/// Builds the slash-separated path upward from the object, e.g. Item under Menu gives
		/// Menu/Item.
		/// </summary>
		private static string Path(GameObject obj)
		{
			string sofar = obj.name;
			for (var it = obj.transform.parent; it != null; it = it.parent)
				sofar = it.name + "/" + sofar;
			return sofar;
		}

		/// <summary>
		/// Static buffer shared by all UiDropdownEditor instances and refilled on each draw.
		/// </summary>
		private static readonly BList<Entry> _temp = new BList<Entry>(10);
	}
}

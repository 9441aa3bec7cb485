/*
 * Binds the generic localized-text inspector to UiText components.
 */
using UnityEditor;

namespace JalreLor
{
	[CustomEditor(typeof(UiText))]
	public class UiTextEditor : LocalizedTextEditor<UiText> {}
}

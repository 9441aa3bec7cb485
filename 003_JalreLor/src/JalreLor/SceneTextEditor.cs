/*
 * Binds the generic localized-text inspector to SceneText components.
 */
using UnityEditor;

namespace JalreLor
{
	[CustomEditor(typeof(SceneText))]
	public class SceneTextEditor : LocalizedTextEditor<SceneText> {}
}

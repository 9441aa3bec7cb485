/*
 * Exposes the builder and ruler UIBuilderGroup instances, assigned in the inspector, through
 * read-only properties.
 */
using UnityEngine;

public class UITools : MonoBehaviour
{
	[SerializeField]
    private UIBuilderGroup _builderGroup;
    [SerializeField]
    private UIBuilderGroup _rulerGroup;

    public UIBuilderGroup BuilderGroup { get { return _builderGroup; } }
    public UIBuilderGroup RulerGroup { get { return _rulerGroup; } }
}

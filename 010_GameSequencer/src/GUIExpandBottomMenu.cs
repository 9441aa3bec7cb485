/*
 * Resizes a bottom menu and moves a middle panel's bottom edge to match. It raises float events
 * with each new size. Drag deltas build up in a stored height that has a 64-unit floor and is
 * divided by the UI scale before it is applied.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GUIExpandBottomMenu : MonoBehaviour
{
    [Serializable]
    public class FloatEvent : UnityEngine.Events.UnityEvent<float> { }

    [SerializeField]
    private FloatEvent OnBottomChange;

    [SerializeField]
    private FloatEvent OnMiddleChange;


    /// <summary>
    /// This is stored before UI scaling; the scale is applied only in UpdateDeltaSize.
    /// </summary>
    [SerializeField]
    private float height = 64;

    [SerializeField]
    private RectTransform bottomMenu;

    [SerializeField]
    private RectTransform middlePanel;

    private float _minHeight = 64;
    private RectTransform _rect;

    public RectTransform Rect {
        get {
            if(_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }

            return _rect;
        }
    }

    /// <summary>
    /// Example: height 64 with a delta y of +40 gives 104; at UIScale 2 the applied size is 52. A
    /// delta of -100 from 64 is held at 64.
    /// </summary>
    public void UpdateDeltaSize(Vector2 size)
    {
        height += size.y;

        height = Mathf.Max(_minHeight, height);

        UpdateSize(height / GameSettings.UIScale);
    }

    /// <summary>
    /// The middle panel's bottom offset is set to the same size, so it begins where the bottom menu
    /// ends. Each target and its event is skipped when that RectTransform is unassigned.
    /// </summary>
    public void UpdateSize(float size)
    {
        if (bottomMenu != null)
        {
            bottomMenu.SetHeight(size);
            OnBottomChange?.Invoke(size);
        }

        if (middlePanel != null)
        {
            middlePanel.offsetMin = new Vector2(middlePanel.offsetMin.x, size);
            OnMiddleChange?.Invoke(size);
        }
    }

    public void UpdateBottomOffset(float offset)
    {
        Rect.offsetMin = new Vector2(Rect.offsetMin.x, offset);
    }

    /// <summary>
    /// The editor applies the raw height here without UI scaling.
    /// </summary>
    private void OnValidate()
    {
        UpdateSize(height);
    }
}

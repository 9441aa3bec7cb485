/*
 * Adjusts a top and a bottom panel on LayoutUpdate; only ButtonScale changes anything.
 */
using UnityEngine;

public class UI_VerticalSplit : UIMonoBehaviour, IUIContainerLayoutUpdate
{
    public enum Type
    {
        HalfSplit,
        TopScale,
        ButtonScale
    }
    [SerializeField] private RectTransform _top;
    [SerializeField] private RectTransform _bottom;
    [SerializeField] private Type type;
    [SerializeField] private float border = 4;
    public void LayoutUpdate()
    {
        switch (type)
        {
            case Type.HalfSplit:
            case Type.TopScale:
                break;
            case Type.ButtonScale:
                // Puts the bottom panel's top edge border below the top panel: a top height of 100
                // with border 4 gives an offsetMax.y of -104.
                _bottom.offsetMax = new Vector2(_bottom.offsetMax.x, -(_top.sizeDelta.y+ border));
                break;
        }
    }
}

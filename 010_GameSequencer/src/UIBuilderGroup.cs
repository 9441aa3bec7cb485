/*
 * Shows a group's entry icons in a scrollable list, hiring one Image per entry and then arranging
 * them. The tweener runs backwards when a non-empty group is shown and forwards when the list is
 * cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBuilderGroup : MonoBehaviour
{
    [SerializeField] private UIScrollableList _list;
    [SerializeField] private RectTransformTweener _tweener;

    public void ShowList(AssetDb.DbGroup group)
    {
        if (group.Entries.Count > 0)
        {
            // An empty group leaves the tweener where it is.
            _tweener.TweenBackwards();
        }

        for (int i = 0; i < group.Entries.Count; i++)
        {
            var img = _list.HireItem<Image>();
            img.sprite = group.Entries[i].Icon;
            img.gameObject.SetActive(true);
        }
        _list.Arrange();
    }

    public void SelectItem(int index)
    {
        _list.SelectIndex(index);
    }

    public void ClearList()
    {
        _list.ClearAll();
        // This guard stops a forward tween that is already running from being restarted.
        if (!_tweener.IsTweeningForward)
        {
            _tweener.TweenForward();
        }
    }
}

/*
 * Shows on-screen text messages as pooled items under a UI list, with at most _visibleAmount of
 * them at once.
 */
using UnityEngine;

public class OnScreenMessage : MonoBehaviour
{
  [SerializeField]
  private int _visibleAmount = 3;
  [SerializeField]
  private float _messageClearTime = 4f;

  [SerializeField]
  private GUIOnScreenMessageItem _prefab;

  [SerializeField]
  private Transform _poolParent;

  [SerializeField]
  private UI_List _parentList;

  private SpawnFactory<GUIOnScreenMessageItem> _factory;

  public void SetText(string text, float timeVisible = 2.6f)
  {
    // Created lazily on the first message. The pool holds one more than the visible count, for
    // example 4 for the default of 3, so a new item can be hired while the oldest is going back.
    if(_factory == null)
      _factory = new SpawnFactory<GUIOnScreenMessageItem>(_prefab, _parentList.transform, _visibleAmount + 1, false, _poolParent);

    //If there are too many messages then remove the oldest one
    if(_parentList.transform.childCount >= _visibleAmount)
      _parentList.transform.GetChild(0).GetComponent<GUIOnScreenMessageItem>().ForceReturnToFactory();

    //Then, throw the new message in the back.
    GUIOnScreenMessageItem item = _factory.HireItem();

    // Passes this component so the item has a reference back to its owner.
    item.Setup(text, timeVisible, this);
    _parentList.Arrange();

    item.gameObject.SetActive(true);
  }

  public void Arrange()
  {
    _parentList.Arrange();
  }
}

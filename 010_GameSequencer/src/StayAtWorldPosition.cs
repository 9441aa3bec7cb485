/*
 * Pins a UI RectTransform over a world point by projecting the point through Camera.main into
 * canvas space each frame.
 */
using UnityEngine;

public class StayAtWorldPosition : MonoBehaviour
{
  private Vector3 _worldPosition = new Vector3(0, 0, 0);
  private Vector2 _offset = new Vector2(0, 0);

  private RectTransform _rTransform;

  public void SetStayWorldPosition(Vector3 worldPos, Vector2 offset)
  {
    _worldPosition = worldPos;
    _offset = offset;
  }

  private void Awake()
  {
    _rTransform = GetComponent<RectTransform>();
  }

  /// <summary>
  /// Repositions right away instead of waiting for the next Update.
  /// </summary>
  public void ForceUpdate()
  {
    Update();
  }

  private void Update()
  {
    var activeCanvas = GUIManager.GetCanvas();
    var canvasRectTransform = activeCanvas.GetComponent<RectTransform>();

    Vector2 viewportPosition = Camera.main.WorldToViewportPoint(_worldPosition);

    // Scales the 0–1 viewport value by the canvas size, shifts it to a centre origin, adds the
    // offset, and truncates. For example, a width of 1920, x of 0.75 and offset of 10 gives 1440 −
    // 960 + 10 = 490.
    viewportPosition.x = (int)(viewportPosition.x * canvasRectTransform.sizeDelta.x - (canvasRectTransform.sizeDelta.x * 0.5f) + _offset.x);
    viewportPosition.y = (int)(viewportPosition.y * canvasRectTransform.sizeDelta.y - (canvasRectTransform.sizeDelta.y * 0.5f) + _offset.y);

    _rTransform.anchoredPosition = viewportPosition;
  }
}

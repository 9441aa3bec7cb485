/*
 * Fades a CanvasGroup in after Show and out after Hide, and deactivates the object once it is
 * fully transparent.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class UIWidget : MonoBehaviour
{
  [SerializeField]
  protected float _fadeInMultiplier = 5f;
  [SerializeField]
  protected float _fadeOutMultiplier = 5f;

  private bool _show;
  protected CanvasGroup _canvasGroup;

  protected virtual void Awake()
  {
    _canvasGroup = GetComponent<CanvasGroup>();
  }

  public virtual void Show()
  {
    // The object is activated first, because an inactive object gets no FixedUpdate to fade in.
    gameObject.SetActive(true);
    _show = true;
  }

  public virtual void Hide()
  {
    _show = false;
  }

  protected virtual void FixedUpdate()
  {
    // Inside FixedUpdate, deltaTime is the fixed step. With a multiplier of 5, a full fade takes
    // about 0.2 seconds.
    if(_show)
      _canvasGroup.alpha = Mathf.Clamp01(_canvasGroup.alpha + Time.deltaTime * _fadeInMultiplier);
    else
    {
      // This is checked before the decrement, so the object switches off one step after alpha
      // reaches 0.
      if(_canvasGroup.alpha == 0)
        gameObject.SetActive(false);

      _canvasGroup.alpha = Mathf.Clamp01(_canvasGroup.alpha - Time.deltaTime * _fadeOutMultiplier);
    }
  }
}

/*
 * Slides a set of child buttons out from behind a primary button and back, in one of four
 * directions, while a background panel grows or shrinks to cover them. SetToggleState is the only
 * public entry; it calls Open or Close, which each start a content tween, a background tween and a
 * rotation of the primary button. The content tween is kept in _contentTween, so a new open or
 * close cancels the one still running. _isOpen changes only in ShowOrHideContent, which runs at
 * once when opening but only when the closing tween finishes.
 */
using Tweening;
using UnityEngine;
using UnityEngine.UI;

public class UIReavealButtonGroup : MonoBehaviour
{
	public void SetToggleState(bool value)
	{
		// Repeated requests for the current state are ignored. While a close is still animating,
		// _isOpen is still true, so a second false call starts Close again.
		if (value == this._isOpen)
		{
			return;
		}
		if (value)
		{
			this.Open();
			return;
		}
		this.Close();
	}

	private void Awake()
	{
		// Cached because TweenBackground reads this rect's size on every open and close.
		this._rectTransform = base.GetComponent<RectTransform>();
	}

	private void Start()
	{
		// Starts closed, with every child deactivated, so the first SetToggleState(true) is not
		// skipped.
		this.ShowOrHideContent(false);
	}

	private void Open()
	{
		if (this._primaryButton != null)
		{
			// Turns the primary button a quarter turn over 0.2 s. Close runs the same rotation in
			// reverse.
			Tween.to(Quaternion.identity, Quaternion.Euler(0f, 0f, 90f), 0.2f, Tween.EaseType.easeInOutQuart, delegate(Tween tween)
			{
				this._primaryButton.localRotation = (Quaternion)tween.Value;
			}, null, 0f, false, 0);
		}
		Tween contentTween = this._contentTween;
		if (contentTween != null)
		{
			// Without this, an unfinished close tween would keep moving the children and hide them
			// when it completes.
			contentTween.Destroy();
		}
		// Children are activated before they start moving so they can be seen sliding out.
		this.ShowOrHideContent(true);
		// The spring ease can overshoot past 1, and MoveContent lerps unclamped, so the buttons
		// bounce past their resting spots.
		this._contentTween = Tween.to(0f, 1f, this.appearSpeed, Tween.EaseType.spring, new TweenDelegate(this.MoveContent), null, 0f, false, 0);
		this.TweenBackground(false);
		if (this._toggle != null)
		{
			// Keeps an attached Toggle in step without raising its value-changed event.
			this._toggle.SetIsOnWithoutNotify(true);
		}
	}

	private void Close()
	{
		if (this._primaryButton != null)
		{
			Tween.to(Quaternion.Euler(0f, 0f, 90f), Quaternion.identity, 0.2f, Tween.EaseType.easeInOutQuart, delegate(Tween tween)
			{
				this._primaryButton.localRotation = (Quaternion)tween.Value;
			}, null, 0f, false, 0);
		}
		Tween contentTween = this._contentTween;
		if (contentTween != null)
		{
			contentTween.Destroy();
		}
		// Children are deactivated only when the closing slide completes, so they stay visible
		// while they retract.
		this._contentTween = Tween.to(1f, 0f, this.appearSpeed, Tween.EaseType.easeOutCubic, new TweenDelegate(this.MoveContent), delegate(Tween tween)
		{
			this.ShowOrHideContent(false);
		}, 0f, false, 0);
		this.TweenBackground(true);
		if (this._toggle != null)
		{
			this._toggle.SetIsOnWithoutNotify(false);
		}
	}

	private void TweenBackground(bool disappear)
	{
		float height = this._rectTransform.GetHeight();
		float width = this._rectTransform.GetWidth();
		// The full size is the rect's own size plus the children and their spacing. For example, a
		// 40-high rect with two 30-high children and spacing 4 gives 40 + 68 = 108.
		float expandedHeight = this.GetExpandedHeight() + height;
		float expandedWidth = this.GetExpandedWidth() + width;
		switch (this.appearDirection)
		{
		case UIReavealButtonGroup.Dir.Up:
			// Pivot and anchors are pinned to the edge the content grows away from, so only the
			// far edge moves. They are set again on every tick.
			Tween.to(disappear ? expandedHeight : height, disappear ? height : expandedHeight, this.appearSpeed, Tween.EaseType.easeOutCubic, delegate(Tween tween)
			{
				this.backgroundTransform.pivot = new Vector2(0.5f, 0f);
				this.backgroundTransform.anchorMax = new Vector2(0.5f, 0f);
				this.backgroundTransform.anchorMin = new Vector2(0.5f, 0f);
				this.backgroundTransform.sizeDelta = new Vector2(this._rectTransform.GetWidth(), (float)tween.Value);
			}, delegate(Tween tween)
			{
				this.backgroundTransform.gameObject.SetActive(true);
			}, 0f, false, 0);
			return;
		case UIReavealButtonGroup.Dir.Down:
			Tween.to(disappear ? expandedHeight : height, disappear ? height : expandedHeight, this.appearSpeed, Tween.EaseType.easeOutCubic, delegate(Tween tween)
			{
				this.backgroundTransform.pivot = new Vector2(0.5f, 1f);
				this.backgroundTransform.anchorMax = new Vector2(0.5f, 1f);
				this.backgroundTransform.anchorMin = new Vector2(0.5f, 1f);
				this.backgroundTransform.sizeDelta = new Vector2(this._rectTransform.GetWidth(), (float)tween.Value);
			}, delegate(Tween tween)
			{
				this.backgroundTransform.gameObject.SetActive(true);
			}, 0f, false, 0);
			return;
		case UIReavealButtonGroup.Dir.Left:
			Tween.to(disappear ? expandedWidth : width, disappear ? width : expandedWidth, this.appearSpeed, Tween.EaseType.easeOutCubic, delegate(Tween tween)
			{
				this.backgroundTransform.pivot = new Vector2(1f, 0.5f);
				this.backgroundTransform.anchorMax = new Vector2(1f, 0.5f);
				this.backgroundTransform.anchorMin = new Vector2(1f, 0.5f);
				this.backgroundTransform.sizeDelta = new Vector2((float)tween.Value, this._rectTransform.GetHeight());
			}, delegate(Tween tween)
			{
				this.backgroundTransform.gameObject.SetActive(true);
			}, 0f, false, 0);
			return;
		case UIReavealButtonGroup.Dir.Right:
			Tween.to(disappear ? expandedWidth : width, disappear ? width : expandedWidth, this.appearSpeed, Tween.EaseType.easeOutCubic, delegate(Tween tween)
			{
				this.backgroundTransform.pivot = new Vector2(0f, 0.5f);
				this.backgroundTransform.anchorMax = new Vector2(0f, 0.5f);
				this.backgroundTransform.anchorMin = new Vector2(0f, 0.5f);
				this.backgroundTransform.sizeDelta = new Vector2((float)tween.Value, this._rectTransform.GetHeight());
			}, delegate(Tween tween)
			{
				this.backgroundTransform.gameObject.SetActive(true);
			}, 0f, false, 0);
			return;
		default:
			return;
		}
	}

	private void MoveContent(Tween tween)
	{
		float progress = (float)tween.Value;
		float offset = 0f;
		for (int i = 0; i < this._groupContent.childCount; i++)
		{
			RectTransform rectTransform = this._groupContent.GetChild(i) as RectTransform;
			// The offset accumulates, so each child sits one slot beyond the one before it. With
			// heights of 30 and spacing 4, children land at 34, 68, 102 and so on.
			offset += ((this.appearDirection == UIReavealButtonGroup.Dir.Up || this.appearDirection == UIReavealButtonGroup.Dir.Down) ? (rectTransform.GetHeight() + this.spacing) : (rectTransform.GetWidth() + this.spacing));
			// Up and Right move along positive axes. Down and Left move along negative ones.
			float signedOffset = (this.appearDirection == UIReavealButtonGroup.Dir.Right || this.appearDirection == UIReavealButtonGroup.Dir.Up) ? offset : (-offset);
			if (this.appearDirection == UIReavealButtonGroup.Dir.Up || this.appearDirection == UIReavealButtonGroup.Dir.Down)
			{
				rectTransform.anchoredPosition = new Vector2(0f, Mathf.LerpUnclamped(0f, signedOffset, progress));
			}
			else
			{
				rectTransform.anchoredPosition = new Vector2(Mathf.LerpUnclamped(0f, signedOffset, progress), 0f);
			}
		}
	}

	/// <summary>
	/// This is the only place _isOpen is written, so it follows whether the children are active.
	/// </summary>
	private void ShowOrHideContent(bool value)
	{
		this._isOpen = value;
		for (int i = 0; i < this._groupContent.childCount; i++)
		{
			this._groupContent.GetChild(i).gameObject.SetActive(value);
		}
	}

	private float GetExpandedHeight()
	{
		float expandedHeight = 0f;
		for (int i = 0; i < this._groupContent.childCount; i++)
		{
			RectTransform rectTransform = this._groupContent.GetChild(i) as RectTransform;
			expandedHeight += rectTransform.GetHeight() + this.spacing;
		}
		return expandedHeight;
	}

	private float GetExpandedWidth()
	{
		float expandedWidth = 0f;
		for (int i = 0; i < this._groupContent.childCount; i++)
		{
			RectTransform rectTransform = this._groupContent.GetChild(i) as RectTransform;
			expandedWidth += rectTransform.GetWidth() + this.spacing;
		}
		return expandedWidth;
	}

	[SerializeField]
	private RectTransform _primaryButton;

	[SerializeField]
	private Transform _groupContent;

	[SerializeField]
	private float spacing = 4f;

	[SerializeField]
	private float appearSpeed = 0.08f;

	[SerializeField]
	private UIReavealButtonGroup.Dir appearDirection;

	[SerializeField]
	private RectTransform backgroundTransform;

	[SerializeField]
	private bool useBackgroundPanel;

	[SerializeField]
	private Toggle _toggle;

	private Tween _contentTween;

	private RectTransform _rectTransform;

	private bool _isOpen;

	public enum Dir
	{
		Up,
		Down,
		Left,
		Right
	}
}

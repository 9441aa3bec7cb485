/*
 * Pooled palette swatch that reports clicks and hovers to callbacks as its index. It grows while
 * hovered.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_PaletteSelectorItem : FactoryItemBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	public RectTransform RectTransform
	{
		get
		{
			return this.rectTransform;
		}
	}

	private void Awake()
	{
		// A reference assigned in the inspector is kept. Otherwise the rect comes from this
		// object.
		if (this.rectTransform == null)
		{
			this.rectTransform = base.GetComponent<RectTransform>();
		}
	}

	public void Setup(Material material, Color color, int index, Action<int> onClickCallback, Action<int, bool> onHoverCallback)
	{
		this._material = material;
		this._index = index;
		// When isFirstIndexTransparent is set, index 0 shows the transparent sprite in gray and
		// ignores the given color.
		if (this.isFirstIndexTransparent && this._index == 0)
		{
			this.image.sprite = this.transparentSprite;
			this.image.color = Color.gray;
		}
		else
		{
			this.image.sprite = this.normalSprite;
			this.image.color = color;
		}
		this.OnClickCallback = onClickCallback;
		this.OnHoverCallback = onHoverCallback;
	}

	protected override void OnReturnToFactory()
	{
		// Callbacks and index are reset so a reused swatch cannot call a previous owner's
		// handlers.
		this._material = null;
		this.OnClickCallback = null;
		this.OnHoverCallback = null;
		this._index = 0;
		base.OnReturnToFactory();
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Action<int> onClickCallback = this.OnClickCallback;
		if (onClickCallback == null)
		{
			return;
		}
		onClickCallback(this._index);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// The swatch grows to 1.2 times its size while hovered. Exit and OnDisable set it back to
		// 1.
		this.RectTransform.localScale = new Vector3(this._hoverScale, this._hoverScale, this._hoverScale);
		Action<int, bool> onHoverCallback = this.OnHoverCallback;
		if (onHoverCallback == null)
		{
			return;
		}
		onHoverCallback(this._index, true);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.RectTransform.localScale = new Vector3(1f, 1f, 1f);
		Action<int, bool> onHoverCallback = this.OnHoverCallback;
		if (onHoverCallback == null)
		{
			return;
		}
		onHoverCallback(this._index, false);
	}

	private void OnDisable()
	{
		// A swatch disabled while hovered comes back at normal size.
		this.RectTransform.localScale = new Vector3(1f, 1f, 1f);
	}

	[SerializeField]
	private Sprite normalSprite;

	[SerializeField]
	private Sprite transparentSprite;

	[SerializeField]
	private bool isFirstIndexTransparent;

	[SerializeField]
	private RectTransform rectTransform;

	[SerializeField]
	private Image image;

	private Material _material;

	private Action<int> OnClickCallback;

	private Action<int, bool> OnHoverCallback;

	private int _index;

	private float _hoverScale = 1.2f;
}

/*
 * Builds a grid of colour swatches from PaletteColors and relays clicks and hovers as UnityEvents.
 * SetupColors hires one item per colour, places it in the grid, records its RectTransform and
 * resizes the panel to fit. A click moves the selector onto that swatch and then raises
 * OnColorChange, while SetIndexWithoutNotification moves it silently. Pointer enter and exit over
 * the whole panel raise OnPaletteHover. SetupColors must run before any index is selected, because
 * the selector reads the recorded transforms.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UI_PaletteSelector : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
	[SerializeField] private int paletteNumbers = 32;
	[SerializeField] private int rows = 2;
	[SerializeField] private float itemSize = 32;
	[SerializeField] private float padding = 4;
	[SerializeField] private int includeNumberOfColors = 32;

	[SerializeField] public List<Color> PaletteColors = new List<Color>();
	
	[SerializeField] private UnityEngine.Events.UnityEvent<int> OnColorChange;
	[SerializeField] private UnityEngine.Events.UnityEvent<int, bool> OnColorHover;
	[SerializeField] private UnityEngine.Events.UnityEvent<bool> OnPaletteHover;
	
	[SerializeField] private FactoryInspectorSetup<UI_PaletteSelectorItem> items;
	
	[SerializeField] private Texture2D palette;
	[SerializeField] private Material material;
	[SerializeField] private RectTransform selector;
	
	public Texture2D PaletteTexture => palette;

	private List<RectTransform> _paletteRectTransforms = new List<RectTransform>();
	public void SetupColors()
	{
		_paletteRectTransforms.Clear();
		items.ClearAll();
		// For example, 32 colours in 2 rows gives 16 columns, and 5 colours in 2 rows gives
		// ceil(2.5), which is 3.
		int columns = Mathf.CeilToInt(includeNumberOfColors / (float)rows);
		for (int i = 0; i < includeNumberOfColors; i++)
		{
			Vector2 startPosition = new Vector2(0, 0);
			// For example, with i = 17, 16 columns, itemSize 32 and padding 4, x is 1 × 32 + 4 =
			// 36 and y is −1 × 32 − 4 = −36. Adding half the item size below then makes the
			// anchored position the swatch's centre.
			startPosition.x = (i % columns) * itemSize + padding;
			startPosition.y = -Mathf.FloorToInt(i / (float)columns) * itemSize - padding;
			
			var item = items.Hire();
			var size = item.RectTransform.sizeDelta;
			startPosition.x += size.x * 0.5f;
			startPosition.y -= size.y * 0.5f;
			
			item.RectTransform.anchoredPosition = startPosition;
			// PaletteColors needs at least includeNumberOfColors entries, or this indexing throws.
			item.Setup(material, PaletteColors[i], i, OnClickCallback, OnHoverCallback);
			_paletteRectTransforms.Add(item.RectTransform);
		}

		// The height uses the rows field, not the computed row count. For example, 16 columns and
		// 2 rows give 16 × 32 + 8 = 520 by 2 × 32 + 8 = 72.
		GetComponent<RectTransform>().sizeDelta = new Vector2(columns * itemSize + padding * 2, rows * itemSize + padding * 2);
		// Keeps the selector drawn on top of the swatches.
		selector.SetAsLastSibling();
	}

	private void OnHoverCallback(int index, bool isHover)
	{
		OnColorHover?.Invoke(index, isHover);
	}

	private void OnClickCallback(int index)
	{
		SetSelectorToIndex(index);
		OnColorChange?.Invoke(index);
	}

	public void SetIndexWithoutNotification(int index)
	{
		SetSelectorToIndex(index);
	}

	private void SetSelectorToIndex(int index)
	{
		// An out-of-range index snaps to the first or last swatch. With no swatches, Count − 1 is
		// −1 and the indexing throws.
		var position = _paletteRectTransforms[Mathf.Clamp(index, 0, _paletteRectTransforms.Count - 1)].anchoredPosition;
		selector.anchoredPosition = position;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		OnPaletteHover?.Invoke(false);
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		OnPaletteHover?.Invoke(true);
	}
}

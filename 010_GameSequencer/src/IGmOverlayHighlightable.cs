/*
 * Exposes the renderers to highlight and whether the item is currently visible.
 */
using UnityEngine;

public interface IGmOverlayHighlightable
{
    Renderer[] Renderers { get; }
    bool IsVisible { get; }
}

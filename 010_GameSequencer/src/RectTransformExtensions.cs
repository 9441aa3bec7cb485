using Bounce.ManagedCollections;
using UnityEngine;

/// <summary>
/// Size helpers for UI rects. Setting a size moves the offsets about the pivot, so the rect grows
/// or shrinks around its pivot whatever its anchors are.
/// </summary>
public static class RectTransformExtensions
{
    public static float GetWidth(this RectTransform trans)
    {
        return trans.rect.width;
    }

    public static float GetHeight(this RectTransform trans)
    {
        return trans.rect.height;
    }

    public static void SetSize(this RectTransform trans, Vector2 newSize)
    {
        Vector2 deltaSize = newSize - trans.rect.size;
        trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
        trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
    }

    public static void SetWidth(this RectTransform trans, float newWidth)
    {
        SetSize(trans, new Vector2(newWidth, trans.rect.size.y));
    }

    public static void SetHeight(this RectTransform trans, float newHeight)
    {
        SetSize(trans, new Vector2(trans.rect.size.x, newHeight));
    }

    /// <summary>
    /// The edit distance between two strings, as the tag search scores it.
    /// </summary>
    public static int LevenshteinDistance(this string a, string b)
    {
        return ManagedCollectionExtensions.LevenshteinDistance(a, b);
    }
}

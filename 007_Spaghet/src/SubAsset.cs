/*
 * Comparison for sorting transforms so that ancestors come before their descendants and siblings
 * keep hierarchy order. SortByParent checks ancestry both ways, then sibling order under a shared
 * parent. Otherwise CommonRoot finds the nearest common ancestor, and the sibling indices of the
 * two branches just below it decide.
 */
using UnityEngine;

public static class SubAsset
{
    public static int SortByParent(Transform a, Transform b)
    {
        if (a.IsChildOf(b))
        {
            return 1;
        }

        if (b.IsChildOf(a))
        {
            return -1;
        }

        if (a.parent == b.parent)
        {
            return a.GetSiblingIndex().CompareTo(b.GetSiblingIndex());
        }

        var (root, aSiblingIndex, bSiblingIndex) = CommonRoot(a, b);
        // Transforms in separate hierarchies have no common root and compare as equal.
        return root == null ? 0 : aSiblingIndex.CompareTo(bSiblingIndex);
    }

    /// <summary>
    /// Example: for R/X/A and R/Y/B the walks meet at R, returning (R, index of X, index of Y);
    /// each index is the one recorded on the step below the match.
    /// </summary>
    private static (Transform, int, int) CommonRoot(Transform a, Transform b)
    {
        var aSiblingIndex = -1;
        for (var aAncestor = a; aAncestor != null; aAncestor = aAncestor.parent)
        {
            var bSiblingIndex = -1;
            for (var bAncestor = b; bAncestor != null; bAncestor = bAncestor.parent)
            {
                if (aAncestor == bAncestor)
                {
                    return (aAncestor, aSiblingIndex, bSiblingIndex);
                }

                bSiblingIndex = bAncestor.GetSiblingIndex();
            }

            aSiblingIndex = aAncestor.GetSiblingIndex();
        }

        // No shared ancestor in any pair of walks.
        return (null, 0, 0);
    }
}

using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
    /// <summary>
    /// The transform's direct children, listed before the caller goes through them, so the caller
    /// may re-parent or destroy them on the way.
    /// </summary>
    public static List<Transform> Children(this Transform transform)
    {
        var children = new List<Transform>(transform.childCount);
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }
        return children;
    }
}

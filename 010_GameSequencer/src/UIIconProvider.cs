/*
 * Supplies icons to the IconProvider base by passing each request to the Icons singleton lookup.
 */
using UnityEngine;
using static AssetDb;

public class UIIconProvider : IconProvider
{
    public override Texture2D GetIcon(string name)
    {
        return Icons.GetIcon(name);
    }
}

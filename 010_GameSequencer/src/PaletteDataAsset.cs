/*
 * Asset data for palettes: named groups, each with an offset, a metallic gradient and a gradient
 * list, plus a texture export path and height.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaletteDataAsset : ScriptableObject
{
    [System.Serializable]
    public class Group
    {
        public int groupOffset;
        public string groupName;
        public Gradient metallic;
        public List<Gradient> GradientList = new List<Gradient>();
    }

    public string textureExportPath = "";
    public List<Group> GroupList = new List<Group>();
    public int TextureHeight = 1024;
}

/*
 * Holds Inspector-set data for building a die from a blueprint prefab: whether faces show numbers
 * or icons, the TextMeshPro font, the normal and highlighted mark colours, and one record per
 * mark.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class DiceCreator : MonoBehaviour
{
    public enum DiceType
    {
        Numbers,
        Icons,
    }

    // blueprint prefab
    public GameObject DiceBlueprint;
    public bool HasBeenCreated;

    public DiceType diceType = DiceType.Icons;

    public TMP_FontAsset font;
    public Color NormalMarkColor = Color.black;
    public Color HighlightedMarkColor = Color.white;
    public DiceMark[] DiceMarks;
    
    /// <summary>
    /// Serializable so each mark's object, text meshes, value, placement and direction can be
    /// edited in the Inspector; it holds data only.
    /// </summary>
    [System.Serializable]
    public class DiceMark
    {
        public GameObject go;
        public TextMeshPro textMesh;
        public List<TextMeshPro> textMeshes;
        public int MarkValue;
        public Vector3 position = Vector3.zero;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localOffset = Vector3.zero;
        public Vector3 MarkDirectionVector = Vector3.zero;
        public string MarkDescriptor = "";
    }
}

/*
 * Holds a serialized list of icon items and builds a name-keyed dictionary over them on first
 * access, plus a separate default item that callers use on a miss.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "IconCollection", menuName = "Icons/Collection")]
public class IconsCollection : ScriptableObject
{
    [System.Serializable]
    public class IconItem
    {
        public Texture2D icon;
        public Sprite sprite;
        public string name = "";
    }

    [SerializeField]
    public List<IconItem> icons = new List<IconItem>();

    Dictionary<string, IconItem> _dictionary;

    public Dictionary<string, IconItem> dictionary
    {
        get
        {
            // The dictionary is built once and then cached, so later edits to icons are not
            // reflected; on duplicate names the first item wins, e.g. two "save" entries keep the
            // earlier one.
            if (_dictionary == null)
            {
                _dictionary = new Dictionary<string, IconItem>();
                for (int i = 0; i < icons.Count; i++)
                {
                    if (!_dictionary.ContainsKey(icons[i].name))
                        _dictionary.Add(icons[i].name, icons[i]);
                }
            }
            return _dictionary;
        }
    }

    public IconItem defaultIcon;
}

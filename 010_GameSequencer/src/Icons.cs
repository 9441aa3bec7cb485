/*
 * Looks up icon textures and sprites by name in a singleton-held IconsCollection, lowercasing the
 * name first and falling back to the collection's default icon when no entry matches.
 */
using Bounce.Singletons;
using UnityEngine;

[SingletonResource("Icons/_Icons")]
public class Icons : SingletonBehaviour<Icons>
{
    [SerializeField] IconsCollection _iconCollection;

    public static Texture2D GetIcon(string name)
    {
        // Entry names are used as keys exactly as stored, so an entry with uppercase letters can
        // never be found here.
        name = name.ToLower();
        if (Instance._iconCollection.dictionary.ContainsKey(name))
            return Instance._iconCollection.dictionary[name].icon;

        return Instance._iconCollection.defaultIcon.icon;
    }

    public static Sprite GetIconSprite(string name)
    {
        name = name.ToLower();
        if (Instance._iconCollection.dictionary.ContainsKey(name))
            return Instance._iconCollection.dictionary[name].sprite;

        return Instance._iconCollection.defaultIcon.sprite;
    }
}

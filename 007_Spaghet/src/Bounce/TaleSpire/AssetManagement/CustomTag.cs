/*
 * Serializable free-text tag tied to a language designator. Two tags are equal only when both text
 * and language match, and the hash is built from the same two parts, so equal tags hash alike.
 */
using System;
using JalreLor;
using UnityEngine;

namespace Bounce.TaleSpire.AssetManagement
{
    [Serializable]
    public class CustomTag
    {
        public string Text;

        /// <summary>
        /// The language is kept in a serialized wrapper hidden from the inspector; the Language
        /// property casts it back.
        /// </summary>
        [SerializeField, HideInInspector] private SerializedUnmanaged16<LanguageDesignator> _language;

        public LanguageDesignator Language => (LanguageDesignator) _language;

        public CustomTag(string text, LanguageDesignator language)
        {
            this.Text = text;
            _language = language;
        }

        public override bool Equals(object obj)
        {
            // Requires the exact runtime type, so null and subclasses compare unequal.
            if (obj?.GetType() != typeof(CustomTag))
            {
                return false;
            }

            if (((CustomTag) obj).Text == Text)
            {
                return ((CustomTag) obj).Language.Equals(Language);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (Text + Language).GetHashCode();
        }
    }
}

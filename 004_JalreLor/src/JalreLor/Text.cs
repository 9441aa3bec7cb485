/*
 * A serializable handle pairing a TextRegistry with an id, reading text and context through that
 * registry and returning null and false when no registry is set. It counts as created only with
 * both a registry and a non-default id; the constructor leaves the id default, and
 * TryRegisterAsNewEntry supplies one.
 */
using System;
using Bounce.Unmanaged;
using UnityEngine;

namespace JalreLor
{
    [Serializable]
    public struct Text: IEquatable<Text>
    {
        [SerializeField] private TextRegistry _registry;
        [SerializeField] private SerializedNGuid _id;

        public TextRegistry Registry => _registry;
        public SerializedNGuid Id => _id;

        public bool IsCreated => _registry != null && !_id.Equals(default(NGuid));

        public Text(TextRegistry registry)
        {
            _registry = registry;
            _id = default;
            StringChanged = null;
        }

        public bool Equals(Text other)
        {
            // The StringChanged event plays no part in equality; only the id and the registry are
            // compared.
            return _id.Equals(other._id) && _registry == other._registry;
        }

        public override string ToString()
        {
            // A missing registry or unknown id yields an empty string instead of null.
            return TryGetText(out string text) ? text : "";
        }

        public event Action<string> StringChanged;

        public bool TryGetText(out string text)
        {
            if (_registry == null)
            {
                text = null;
                return false;
            }
            return _registry.TryGetText(_id, out text);
        }

        public bool TryGetContext(out string context)
        {
            if (_registry == null)
            {
                context = null;
                return false;
            }
            return _registry.TryGetContext(_id, out context);
        }

        /// <summary>
        /// Takes the handle by ref because Text is a struct; on success it is replaced by a new
        /// value holding the id, which drops any StringChanged subscribers. If the registry already
        /// holds the generated id, the handle is left unchanged and false is returned.
        /// </summary>
        public static bool TryRegisterAsNewEntry(ref Text self, string text, string context)
        {
            if (NGuid.TryGenerateNewGuid(out var id))
            {
                if (self._registry.TryRegisterText(id, text, context))
                {
                    self = new Text
                    {
                        _registry = self._registry,
                        _id = id
                    };
                    return true;
                }
            }
            return false;
        }
    }
}

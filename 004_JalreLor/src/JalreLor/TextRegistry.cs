/*
 * An asset mapping ids to text entries through a dictionary, which is copied to an array before
 * saving and rebuilt from that array after loading. Text lookups prefer a LanguageManager
 * translation for the id and fall back to the stored text. Registering refuses an id that is
 * already present.
 */
using System.Collections.Generic;
using System.Linq;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using UnityEngine;

namespace JalreLor
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/JalreLor/TextRegistry", order = 1)]
    public sealed class TextRegistry : ScriptableObject, ISerializationCallbackReceiver
    {
        [SerializeField] private Entry[] _serializedEntries;

        private readonly Dictionary<NGuid, Entry> _entries = new();

        public bool TryGetText(NGuid id, out string text)
        {
            if (_entries.TryGetValue(id, out var entry))
            {
                // The id must already exist in this registry; a translation alone is not enough
                // for the lookup to succeed.
                if (!LanguageManager.TryGetTranslationFor(id, out text))
                {
                    text = entry.Text;
                }
                return true;
            }
            text = null;
            return false;
        }

        public bool TryGetContext(SerializedNGuid id, out string context)
        {
            if (_entries.TryGetValue(id, out var entry))
            {
                context = entry.Context;
                return true;
            }
            context = null;
            return false;
        }

        public void OnBeforeSerialize()
        {
            _serializedEntries = _entries.Values.ToArray();
        }

        public void OnAfterDeserialize()
        {
            // Cleared first so a reload never mixes stale entries with the saved ones.
            _entries.Clear();
            if (_serializedEntries != null)
            {
                foreach (var kv in _serializedEntries)
                {
                    // When the saved array holds duplicate ids, the first entry wins and later
                    // ones are dropped without notice.
                    _entries.TryAdd(kv.Id, kv);
                }
            }
        }

        public bool TryRegisterText(NGuid id, string text, string path)
        {
            // The path argument is stored as the entry's context.
            return _entries.TryAdd(id, new Entry {Id = id, Text = text, Context = path});
        }

        public Entry[] ToArray()
        {
            return _entries.Values.ToArray();
        }
    }
}

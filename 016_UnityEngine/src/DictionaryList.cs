/*
 * Keeps key/value pairs in two parallel lists that Unity can serialize, plus a Dictionary rebuilt
 * lazily from those lists for lookups. Every mutator updates both lists and the dictionary,
 * keeping index i of keys matched to index i of values. Enumeration, List and Values follow list
 * order, which is insertion order.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

[System.Serializable]
public class DictionaryList<T_key, T_Value> : IEnumerable<T_Value>
{
    [SerializeField] List<T_Value> values = new List<T_Value>();
    [SerializeField] List<T_key> keys = new List<T_key>();

    /// <summary>
    /// Not serialized, so it stays null after deserialization until the dictionary property
    /// rebuilds it from keys and values. Duplicate keys in the lists make that rebuild throw.
    /// </summary>
    Dictionary<T_key, T_Value> _dictionary;

    Dictionary<T_key, T_Value> dictionary
    {
        get
        {
            if (_dictionary == null)
            {
                _dictionary = new Dictionary<T_key, T_Value>();
                for (int i = 0; i < values.Count; i++)
                    _dictionary.Add(keys[i], values[i]);
            }
            return _dictionary;
        }
    }

    public IReadOnlyList<T_key> Keys { get { return keys; } }
    public IReadOnlyList<T_Value> List { get { return values; } }
    public IReadOnlyList<T_Value> Values { get { return values; } }

    public T_Value this[T_key key]
    {
        get { return dictionary[key]; }
        // Setting an existing key overwrites its value in place and keeps its position; a new key
        // is appended to the end of both lists. IndexOf makes this linear in Count.
        set
        {
            dictionary[key] = value;

            int index = keys.IndexOf(key);
            if (index >= 0)
                values[index] = value;
            else
            {
                keys.Add(key);
                values.Add(value);
            }
        }
    }

    public int Count
    {
        get { return values.Count; }
    }

    public void Clear()
    {
        values.Clear();
        keys.Clear();
        dictionary.Clear();
    }

    public void Add(T_key key, T_Value value)
    {
        if (dictionary.ContainsKey(key))
        {
            Debug.LogError("Dictionary already contains key");
            return;
        }

        keys.Add(key);
        values.Add(value);
        dictionary.Add(key, value);
    }

    public void Remove(T_key key)
    {
        if (!dictionary.ContainsKey(key))
            return;

        var index = keys.IndexOf(key);
        dictionary.Remove(key);
        keys.RemoveAt(index);
        values.RemoveAt(index);
    }

    /// <summary>
    /// Removes only the first entry, in list order, whose value matches, together with its key.
    /// </summary>
    public void Remove(T_Value value)
    {
        if (!dictionary.ContainsValue(value))
            return;
        var index = values.IndexOf(value);
        dictionary.Remove(keys[index]);
        keys.RemoveAt(index);
        values.RemoveAt(index);
    }

    public bool ContainsKey(T_key key)
    {
        return dictionary.ContainsKey(key);
    }

    public bool TryGetValue(T_key key, out T_Value value)
    {
        return dictionary.TryGetValue(key, out value);
    }

    public IEnumerator<T_Value> GetEnumerator()
    {
        return values.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return values.GetEnumerator();
    }

    public string ToLongString()
    {
        string retStr = "{";

        foreach (var val in dictionary)
            retStr += $"    {val.Key}: {val.Value},\n";

        retStr += "}";

        return retStr;
    }
}

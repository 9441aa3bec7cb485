using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// A collection of unique key/value pairs, where K is a type whose first 4 bytes could be considered a reasonable
/// approximation of a hash value. Backing store is just an array, and the first 4 bytes of K (the 'subkey')
/// are compared when searching, before comparing the full value using IEquatable{K}'s Equals method. This is
/// generally faster than a hash map for small collections, but always have an explicit upper length.
/// </summary>
public sealed class SubkeyScanMap<K,V> where K : unmanaged, IEquatable<K> {
  // the subkeys, which are the first 4 bytes of K, used for optimising checks
  private readonly int[] _subkeys;
  
  // key/values
  private readonly (K,V)[] _data;

  public enum TryAddResult {
    Success = 0,
    
    /// <summary>
    /// an item with the same key already exists in set
    /// </summary>
    DuplicateKey = 1,
    
    /// <summary>
    /// the set is full
    /// </summary>
    MapFull = 2,
}

  // active length
  public int Count => _len;
  private int _len = 0;

  /// <summary>
  /// Keys must be at least 4 bytes so the first int can be read from them; capacity is fixed and
  /// capped at 64.
  /// </summary>
  public unsafe SubkeyScanMap(int maxLength) {
    // as long as there are at least 4 bytes in K, we can use the first 4 bytes to guess equality
    if (sizeof(K) < 4) {
      throw new Exception(typeof(K).Name + " is too small to be used as a key");
    }

    if (maxLength > 64) {
      throw new Exception("At this point you should definitely be using a dictionary");
    }
    
    _data = new (K, V)[maxLength];
    _subkeys = new int[maxLength];
  }

  /// <summary>
  /// Reinterprets the first 4 bytes of the key as an int; only a cheap prefilter, a match still
  /// needs Equals.
  /// </summary>
  private static unsafe int Subkey(K key) => *(int*)&key;

  // check if we can use the key value to find the index of the match, which is a lot faster
  // than actually comparing the full type
  
  public V this[K key] {
    get {
      var subkey = Subkey(key);
      for (int i = 0; i < _len; i++) {
        if (_subkeys[i] == subkey && _data[i].Item1.Equals(key)) {
          return _data[i].Item2;
        }
      }

      throw new KeyNotFoundException();
    }
    // Setting an absent key adds it without a capacity check, so past maxLength the array write
    // throws instead of returning MapFull.
    set {
      int index = FindIndex(key);
      if (index == -1) {
        AddNoCheck(key, value);
      }
      else {
        _data[index] = (key, value);
      }
    }
  }

  public void Clear() {
    _len = 0;

    for (int i = 0; i < _len; i++) {
      _data[i] = default;
    }
  }

  /// <summary>
  /// Removal moves the last entry into the freed slot, so order is not kept and indices from
  /// FindIndex or GetBuffer go stale.
  /// </summary>
  public bool Remove(K key) {
    var subkey = Subkey(key);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Item1.Equals(key)) {
        var last = _len - 1;
        if (i != last) {
          _subkeys[i] = _subkeys[last];
          _data[i] = _data[last];
        }
        _len--;
        return true;
      }
    }

    return false;
  }

  public bool Remove(K key, out V val) {
    var subkey = Subkey(key);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Item1.Equals(key)) {
        val = _data[i].Item2;
        
        var last = _len - 1;
        if (i != last) {
          _subkeys[i] = _subkeys[last];
          _data[i] = _data[last];
        }
        _len--;
        return true;
      }
    }

    val = default;
    return false;
  }
  
  /// <summary>
  /// Returns the live backing array; only the first activeLength entries are valid and later writes
  /// show through.
  /// </summary>
  public (K,V)[] GetBuffer(out int activeLength) {
    activeLength = _len;
    return _data;
  }
  
  /// <summary>
  /// Linear scan over values with no subkey prefilter; returns the first match in storage order.
  /// </summary>
  public bool TryGetKeyByValue(V val, out K key) {
    for (int i = 0; i < _len; i++) {
      if (_data[i].Item2.Equals(val)) {
        key = _data[i].Item1;
        return true;
      }
    }

    key = default;
    return false;
  }

  public bool TryGetValueIndex(K key, out V val, out int index) {
    var subkey = Subkey(key);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Item1.Equals(key)) {
        val = _data[i].Item2;
        index = i;
        return true;
      }
    }

    val = default;
    index = -1;
    return false;
  }
  
  public bool TryGetValue(K key, out V val) {
    return TryGetValueIndex(key, out val, out _);
  }

  /// <summary>
  /// The value for key, or defaultVal when the key is absent.
  /// </summary>
  public V GetOrDefault(K key, V defaultVal = default) => TryGetValue(key, out var val) ? val : defaultVal;

  public bool ContainsKey(K key) => FindIndex(key) != -1;

  public int FindIndex(K key) {
    var subkey = Subkey(key);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Item1.Equals(key)) {
        return i;
      }
    }

    return -1;
  }

  /// <summary>
  /// Returns default(V) when nothing matches, which cannot be told apart from a stored default
  /// value.
  /// </summary>
  public V FindValue(Func<V,bool> predicate) {
    for (int i = 0; i < _len; i++) {
      if (predicate(_data[i].Item2)) {
        return _data[i].Item2;
      }
    }

    return default(V);
  }

  /// <summary>
  /// Full is checked before duplicate, so a full map reports MapFull even for a key it already
  /// holds.
  /// </summary>
  public TryAddResult TryAdd(K key, V val) {
    // full
    if (_len >= _subkeys.Length) {
      return TryAddResult.MapFull;
    }
      
    if (ContainsKey(key)) {
      return TryAddResult.DuplicateKey;
    }

    AddNoCheck(key, val);
    return TryAddResult.Success;
  }

  public void Add(K key, V val) {
    switch (TryAdd(key, val)) {
      case TryAddResult.Success:
        return;
      case TryAddResult.DuplicateKey:
        throw new ArgumentException("An item with the same key has already been added.");
      case TryAddResult.MapFull:
        throw new ArgumentException($"{nameof(SubkeyScanMap<K,V>)}: map is full.");
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  private void AddNoCheck(K key, V val) {
    var subkey = Subkey(key);
    _subkeys[_len] = subkey;
    _data[_len] = (key, val);
    _len++;
  }
}

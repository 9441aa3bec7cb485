using System;
using System.Runtime.CompilerServices;

/// <summary>
/// A collection of unique values, where V is a type whose first 4 bytes could be considered a reasonable
/// approximation of a hash value. Backing store is just an array, and the first 4 bytes of V (the 'subkey')
/// are compared when searching, before comparing the full value using IEquatable{K}'s Equals method. This is
/// generally faster than a hash map for small collections, but always have an explicit upper length.
/// </summary>
public sealed class SubkeyScanSet<V> where V : unmanaged, IEquatable<V> {
  // the subkeys, which are the first 4 bytes of K, used for optimising checks
  private readonly int[] _subkeys;
  
  // the values
  private readonly V[] _data;

  // active length
  public int Count => _len;
  private int _len = 0;

  /// <summary>
  /// Values must be at least 4 bytes so the first int can serve as the subkey; capacity is fixed
  /// and capped at 64.
  /// </summary>
  public unsafe SubkeyScanSet(int maxLength) {
    // as long as there are at least 4 bytes in K, we can use the first 4 bytes to guess equality
    if (sizeof(V) < 4) {
      throw new Exception(typeof(V).Name + " is too small to be used as a val");
    }
    
    if (maxLength > 64) {
      throw new Exception("At this point you should definitely be using a dictionary");
    }

    _data = new V[maxLength];
    _subkeys = new int[maxLength];
  }

  private static unsafe int Subkey(V val) => *(int*)&val;

  public void Clear() {
    _len = 0;

    for (int i = 0; i < _len; i++) {
      _data[i] = default;
    }
  }

  /// <summary>
  /// Swap-with-last removal: order is not kept and earlier indices may point to a different value.
  /// </summary>
  public bool Remove(V val) {
    var subkey = Subkey(val);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Equals(val)) {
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

  /// <summary>
  /// Returns the live backing array; only the first activeLength entries are valid.
  /// </summary>
  public V[] GetBuffer(out int activeLength) {
    activeLength = _len;
    return _data;
  }
  
  public bool Contains(V val) => FindIndex(val) != -1;

  public int FindIndex(V val) {
    var subkey = Subkey(val);
    for (int i = 0; i < _len; i++) {
      if (_subkeys[i] == subkey && _data[i].Equals(val)) {
        return i;
      }
    }

    return -1;
  }

  public V Find(Func<V,bool> predicate) {
    for (int i = 0; i < _len; i++) {
      if (predicate(_data[i])) {
        return _data[i];
      }
    }

    return default(V);
  }

  /// <summary>
  /// Returns true when the value was newly added, false if already present. There is no capacity
  /// check, so adding past maxLength throws from the array write.
  /// </summary>
  public bool Add(V val) {
    var exists = !Contains(val);
    if (exists) {
      AddNoCheck(val);
    }

    return exists;
  }

  private void AddNoCheck(V val) {
    var subkey = Subkey(val);
    _subkeys[_len] = subkey;
    _data[_len] = val;
    _len++;
  }
}

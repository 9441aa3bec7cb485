/*
 * A first-in, first-out queue built on a growable BList. Items are appended at the end, and a head
 * index moves forward on each dequeue, so dequeuing never shifts elements. Slots before the head
 * are dead. Once the head passes the cleanup threshold, the next enqueue moves the live items to
 * the front before appending. Dequeuing the last live item clears the whole list and resets the
 * head to zero.
 */
using Bounce.ManagedCollections;

public class BQueue<T> {
  private readonly BList<T> _list;
  private readonly int _cleanupThreshold;
  
  /// <summary>
  /// Index of the next item to dequeue; every slot below it has already been dequeued.
  /// </summary>
  private int _headPos;

  public int Length => _list.Length - _headPos;
  public int Capacity {
    get => _list.Capacity;
    set => _list.Capacity = value;
  }
  
  public BQueue(int capacity = 10, int cleanupThreshold = 100) {
    _list = new BList<T>(capacity);
    _cleanupThreshold = cleanupThreshold;
    _headPos = 0;
  }

  public BQueue(T[] elems, int cleanupThreshold = 100) {
    _list = new BList<T>(elems);
    _cleanupThreshold = cleanupThreshold;
    _headPos = 0;
  }

  public BQueue(BList<T> elems, int cleanupThreshold = 100) {
    _list = new BList<T>(elems);
    _cleanupThreshold = cleanupThreshold;
    _headPos = 0;
  }

  public void Clear() {
    _list.Clear();
    _headPos = 0;
  }

  /// <summary>
  /// Returns the backing array itself, not a copy, with the live items running from start up to
  /// bufferLen (exclusive).
  /// </summary>
  public T[] GetBufferUnsafe(out int start, out int bufferLen) {
    var buf = _list.GetBufferUnsafe(out bufferLen);
    start = _headPos;
    return buf;
  }

  private void MaybeClean() {
    // E.g. threshold 100, head 101 and 5 live items: slots 101..105 move to 0..4, the list is
    // resized to 5 and the head returns to 0.
    if (_headPos > _cleanupThreshold) {
      // pull the enqueued ahead of the deq count
      var length = Length;
      var buf = _list.GetBufferUnsafe(out var _);
      System.Array.Copy(buf, _headPos, buf, 0, length);
      _list.Resize(length);
      _headPos = 0;
    }
  }

  public void Enqueue(T item) {
    MaybeClean();
    _list.Add(item);
  }

  public void EnqueueRange(T[] item) {
    MaybeClean();
    _list.AddRange(item);
  }
  
  public void EnqueueRange(System.Collections.Generic.List<T> item) {
    MaybeClean();
    _list.AddRange(item);
  }

  public void EnqueueRange(BList<T> item) {
    MaybeClean();
    _list.AddRange(item);
  }

  public T Dequeue() {
    var retIndex = _headPos;
    var val = _list[retIndex];
    
    // offset
    _headPos++;

    // remove dangling reference
    if (_headPos == _list.Length) {
      Clear();
    }
    else {
      _list[retIndex] = default;
    }

    return val;
  }

  public bool TryPeek(out T val) {
    // A head equal to the list length means no live items remain.
    if (_headPos == _list.Length) {
      val = default;
      return false;
    }

    val = _list[_headPos];
    return true;
  }

  public T[] ToArray() {
    var len = Length;
    var ret = new T[len];
    var buf = _list.GetBufferUnsafe(out var _);
    System.Array.Copy(buf, _headPos, ret, 0, len);
    return ret;
  }
}

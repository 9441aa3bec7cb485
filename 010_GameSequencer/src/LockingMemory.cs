/*
 * Wraps the coverage queries of Memory in a monitor lock taken with TryEnter, so a query never
 * waits: when another thread holds the lock it returns false at once with result false. Aquire and
 * Release let a caller hold the same lock across other calls.
 */
using Bounce.Unmanaged;
using System.IO;
using System.Threading;
using UnityEngine;

public class LockingMemory : Memory
{
    private object _lock = new object();

    public LockingMemory(Vector2 center, float size, byte maxSubdivisions)
        : base(center, size, maxSubdivisions)
    {
    }
    private LockingMemory(Vector2 center, float size, byte maxSubdivisions, Node root) 
        : base(center, size, maxSubdivisions, root)
    {
    }
    /// <summary>
    /// The return value says whether the lock was taken; result means something only when it is
    /// true. Monitor is reentrant, so a thread already holding the lock via Aquire still gets an
    /// answer.
    /// </summary>
    public bool SafeTryGetIsUncovered(Vector2 pos, bool clampToRegion, out bool result)
    {
        if (Monitor.TryEnter(_lock))
        {
            try
            {
                // Clamping moves an outside point to just inside the edge, so it reads the nearest
                // border cell.
                if (clampToRegion)
                    pos = Vector2.Min(Vector2.Max(pos, _boundMin), _boundMax);

                result = IsUncovered(pos);
                return true;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
        result = false;
        return false;
    }
    public bool SafeTryGetIsUncovered(Vector2[] points, bool clampToRegion, out bool result)
    {
        if (Monitor.TryEnter(_lock))
        {
            try
            {
                result = IsUncovered(points, clampToRegion);
                return true;
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }
        result = false;
        return false;
    }
    public bool Aquire() => Monitor.TryEnter(_lock);
    public void Release() => Monitor.Exit(_lock);
    new public static LockingMemory Deserialize(BinaryReader br)
    {
        var center = br.ReadVector2();
        var size = br.ReadSingle();
        var maxSubdivisions = br.ReadByte();
        var halfSize = size / 2.0f;
        var root = Node.Deserialize(br, 0, center.x - halfSize, center.y - halfSize, center.x + halfSize, center.y + halfSize);
        return new LockingMemory(center, size, maxSubdivisions, root);
    }
    /// <summary>
    /// Copies a serialized LockingMemory from reader to writer byte for byte: center, size,
    /// subdivision byte, then the node tree.
    /// </summary>
    public static void VersionN_16(BinaryReader br, BinaryWriter bw)
    {
        var c = br.ReadVector2();
        bw.Write(c);
        var s = br.ReadSingle();
        bw.Write(s);
        var m = br.ReadByte();
        bw.Write(m);
        Node.VersionN_16(br, bw);
    }
}

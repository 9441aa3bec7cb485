/*
 * A message with an integer id that writes into a byte list, reads from a byte view at a
 * by-reference offset, and returns itself to a pool.
 */
using Bounce.Unmanaged;
using Unity.Collections;

public interface IWsMsg
{
    int MsgId { get; }
    void ReturnToPool();
    void Write(NativeList<byte> data);
    bool Read(NativeRefView<byte> data, ref int byteOffset);
}

/*
 * A request with an id, an index, a send time and a deadline. It has exception and retry
 * callbacks, handles reply bytes from an offset, writes itself to a byte list and returns its
 * internals to pools.
 */
using System;
using Unity.Collections;

public interface IWsRequest
{
    int Id { get; }
    int Index { get; }
    float TimeSent { get; }
    float Deadline { get; }
    Action<Exception> ExceptionCallback { get; }
    Func<WsRequestFailure, bool> ShouldRetryCallback { get; }

    void OnMessage(byte[] msgBytes, int byteOffset);
    void Write(NativeList<byte> msg);
    void ReturnInternalsToPools();
}

using Unity.Collections;
using Unity.Mathematics;

/// <summary>
/// A websocket-bound request message must inherit from this class.
/// </summary>
public abstract class WsRequestMsg
{
    /// <summary>
    /// Set by the caller; WsRequest.Write passes its own Id, not this value.
    /// </summary>
    public long ReqId;
    public int MsgKind;

    /// <summary>
    /// Appends this message's body after the header already written into data.
    /// </summary>
    public abstract void Write(NativeList<byte> data, int requestId);
}

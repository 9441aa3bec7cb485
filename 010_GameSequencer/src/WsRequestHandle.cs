/// <summary>
/// A consumer of the websocket may want to hold onto a structure pointing to a request.
/// </summary>
public struct WsRequestHandle
{
    public long Id;
    /// <summary>
    /// Zero marks an unset handle, so real request ids must never be zero.
    /// </summary>
    internal bool IsValid => Id != 0;
    public WsRequestHandle(long requestId)
    {
        Id = requestId;
    }
}

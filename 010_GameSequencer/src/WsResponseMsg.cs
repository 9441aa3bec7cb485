using Bounce.Unmanaged;

/// <summary>
/// A websocket-bound response message must inherit from this class.
/// </summary>
public abstract class WsResponseMsg
{
    /// <summary>
    /// Returns false when the bytes cannot be decoded; advances byteOffset past what it consumed.
    /// </summary>
    public abstract bool Read(NativeRefView<byte> data, ref int byteOffset);
}

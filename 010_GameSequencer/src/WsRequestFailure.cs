/// <summary>
/// A request that fails has this class passed to it for it to decide what to do about it.
/// </summary>
public class WsRequestFailure
{
}

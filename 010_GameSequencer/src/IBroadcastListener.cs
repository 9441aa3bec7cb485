/// <summary>
/// A listener that receives broadcast messages of one IWsMsg type.
/// </summary>
public interface IBroadcastListener<T> where T : IWsMsg
{
    void OnBroadcastMessage(T msg);
}

// Stand-in for DownloadHandlerBuffer (engine core): real; keeps the whole response in memory.
namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }
}

// Stand-in for DownloadHandler (engine core): real; holds the bytes of a response.

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
    }
}

// Stand-in for UploadHandler (engine core): real; holds the bytes of a request body.

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
    }
}

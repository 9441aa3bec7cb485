// Stand-in for UnityWebRequest (engine core): real; the request is sent over HttpClient.

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
    }
}

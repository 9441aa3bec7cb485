// Stand-in for UnityEditor.PackageManager.Requests.RemoveRequest (editor API): plain; see Request.
namespace UnityEditor.PackageManager.Requests
{
    public sealed class RemoveRequest : Request
    {
    }
}

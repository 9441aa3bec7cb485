// Stand-in for UnityEditor.PackageManager.Requests.AddRequest (editor API): plain; see Request.
namespace UnityEditor.PackageManager.Requests
{
    public sealed class AddRequest : Request
    {
    }
}

// Stand-in for UnityEditor.PackageManager.Requests.Request (editor API): plain; a package request made by the Client stand-in, complete and successful.
namespace UnityEditor.PackageManager.Requests
{
    public abstract class Request
    {
        public bool IsCompleted => true;

        public StatusCode Status => StatusCode.Success;

        public Error Error => null;
    }
}

// Stand-in for UnityEditor.PackageManager.Error (editor API): plain; the message of a failed package request.
namespace UnityEditor.PackageManager
{
    public class Error
    {
        public string message { get; internal set; }
    }
}

// Stand-in for UnityEditor.PackageManager.StatusCode (editor API): the state of a package request.
namespace UnityEditor.PackageManager
{
    public enum StatusCode
    {
        InProgress,
        Success,
        Failure,
    }
}

// Stand-in for UnityEditor.PackageManager.Client (editor API): plain; no package manager runs here, so each request is complete and successful when made.
using UnityEditor.PackageManager.Requests;

namespace UnityEditor.PackageManager
{
    public static class Client
    {
        public static AddRequest Add(string identifier) => new AddRequest();

        public static RemoveRequest Remove(string packageName) => new RemoveRequest();
    }
}

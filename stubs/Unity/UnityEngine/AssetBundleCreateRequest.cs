// Stand-in for UnityEngine.AssetBundleCreateRequest (engine asset bundles): the finished load of a
// bundle file, holding the bundle (null when the file could not be read).
namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }
}

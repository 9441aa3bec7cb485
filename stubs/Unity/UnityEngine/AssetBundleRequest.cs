// Stand-in for UnityEngine.AssetBundleRequest (engine asset bundles): the finished load of one asset
// from a bundle, holding the asset (null when the bundle has no asset of that name).
namespace UnityEngine
{
    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}

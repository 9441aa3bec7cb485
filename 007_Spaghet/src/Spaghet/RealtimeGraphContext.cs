/*
 * Read-only pair of the asset script and the asset's root transform that a graph is built with.
 */
namespace Spaghet
{
    using UnityEngine;

    public class RealtimeGraphContext
    {
        public readonly Transform       AssetRootTransform;
        public readonly TsAssetScript Script;

        public RealtimeGraphContext(
            TsAssetScript script,
            Transform assetRootTransform
        )
        {
            AssetRootTransform = assetRootTransform;
            Script           = script;
        }
    }
}

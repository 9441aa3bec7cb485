/*
 * A serializable script record holding a 16-byte id, a name and the graph as JSON. OpenGraph loads
 * a RealtimeGraph from that JSON together with this script and the asset root. Save stores new
 * JSON and assigns a random Guid when the id bytes are null or all zero. It then rebuilds the
 * TsAsset on the context's root and records prefab instance modifications, so the change is kept
 * on the prefab instance.
 */
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using UnityEditor;
using UnityEngine;

namespace Spaghet
{
    using static IReadOnlyListExtensions;
    
    [System.Serializable]
    public class TsAssetScript
    {
        [SerializeField] private byte[] _idBytes = new byte[16];
        /// <summary>
        /// A new NGuid is built from the stored bytes on each read.
        /// </summary>
        public NGuid Id => new NGuid(_idBytes);

        public string Name;

        [SerializeField, HideInInspector]
        private string                   _graph;

        public RealtimeGraph OpenGraph(Transform assetRootTransform)
        {
            return RealtimeGraph.HackyLoadTmp(new RealtimeGraphContext(this, assetRootTransform), _graph);
        }

        public void Save(string json, RealtimeGraphContext context)
        {
            _graph = json;

            // The id is generated only when unset, so an existing id stays the same across saves.
            if (_idBytes == null ||
                !_idBytes.Exists(x => x != 0))
            {
                // Write out the guid as bytes since builtin types such as byte[] and arrays work with unity serialization.
                var guidSerializationFriendly = new byte[16];
                NativeHelpers.WriteUnmanagedIntoByteArray(new NGuid(System.Guid.NewGuid()), guidSerializationFriendly);
                _idBytes = guidSerializationFriendly;
            }

            // With a null context, tsAsset is null and no rebuild happens.
            var tsAsset = context?.AssetRootTransform.GetComponent<TsAsset>();
            if (tsAsset != null)
            {
                tsAsset.Rebuild();
            }

            if (context != null)
            {
                // Editor-only: recording modifications on the nearest prefab instance root keeps
                // the changed serialized fields as instance overrides.
                var root = PrefabUtility.GetNearestPrefabInstanceRoot(context.AssetRootTransform);
                if (root != null)
                {
                    PrefabUtility.RecordPrefabInstancePropertyModifications(root);
                }
            }
        }
    }
}

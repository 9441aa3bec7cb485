/*
 * Holds a Unity MeshCollider with its dynamic sub-asset, and packs the mesh untransformed together
 * with the sub-asset's position in the given array.
 */
using BSR;
using Bounce.ManagedCollections;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.TaleSpire.Physics
{
    public class DynamicMeshCollider
    {
        private DynamicSubAsset _subAsset;
        private MeshCollider _collider;

        /// <summary>
        /// False when the collider or its shared mesh is missing; Pack reads the shared mesh.
        /// </summary>
        public bool IsValid =>  _collider?.sharedMesh != null;

        public DynamicMeshCollider(DynamicSubAsset subAsset, MeshCollider collider)
        {
            _subAsset = subAsset;
            _collider = collider;
        }

        public void Pack<V>(ref Builder<V> builder, ref Packed root, DynamicSubAsset[] subAssets) where V : unmanaged
        {
            // The identity transform keeps vertices in the mesh's own space, unlike
            // StaticMeshCollider, which moves them to root space.
            MeshColliderData.Pack(ref builder, ref root.MeshData, _collider, float4x4.identity);
            root.SubAssetIndex = subAssets.IndexOf(_subAsset);
        }

        public struct Packed
        {
            public MeshColliderData MeshData;
            public int SubAssetIndex;
        }
    }
}

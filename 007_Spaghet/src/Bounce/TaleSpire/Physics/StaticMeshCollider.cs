/*
 * Wraps a Unity MeshCollider and its static sub-asset, packing the mesh with every vertex moved
 * into asset root space by the sub-asset's TRSFromRoot matrix.
 */
using BSR;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Bounce.TaleSpire.Physics
{
    public class StaticMeshCollider
    {
        private StaticSubAsset _subAsset;
        private MeshCollider _collider;

        public bool IsValid => _collider?.sharedMesh != null;

        public StaticMeshCollider(StaticSubAsset subAsset, MeshCollider collider)
        {
            _subAsset = subAsset;
            _collider = collider;
        }

        public void Pack<V>(ref Builder<V> builder, ref Packed root) where V : unmanaged
        {
            // Unlike the dynamic version, no sub-asset index is stored; the packed record holds
            // only the mesh data.
            MeshColliderData.Pack(ref builder, ref root.MeshData, _collider, _subAsset.TRSFromRoot);
        }

        public struct Packed
        {
            public MeshColliderData MeshData;
        }
    }
}

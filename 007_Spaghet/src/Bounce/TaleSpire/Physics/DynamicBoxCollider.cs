/*
 * Holds a Unity BoxCollider together with the dynamic sub-asset it belongs to, and packs its
 * center and size into a blittable record. That record refers to the sub-asset by its position in
 * the array passed to Pack.
 */
using BSR;
using Bounce.ManagedCollections;
using UnityEngine;
using Unity.Mathematics;

namespace Bounce.TaleSpire.Physics
{
    public class DynamicBoxCollider
    {
        private DynamicSubAsset _subAsset;
        private BoxCollider _collider;

        public DynamicBoxCollider(DynamicSubAsset subAsset, BoxCollider collider)
        {
            _subAsset = subAsset;
            _collider = collider;
        }
        public void Pack<V>(ref Builder<V> builder, ref Packed root, DynamicSubAsset[] subAssets) where V : unmanaged
        {
            root.SubAssetIndex = subAssets.IndexOf(_subAsset);
            root.Center = _collider.center;
            root.Size = _collider.size;
            // The bevel radius is a fixed constant, not read from the collider.
            root.BevelRadius = 0.05f;
        }

        public struct Packed
        {
            public float3 Center;
            public float3 Size;
            public float BevelRadius;
            public int SubAssetIndex;
        }
    }
}

using System;
using Unity.Entities;
using Unity.Entities.Serialization;
using UnityEngine;

namespace Bounce.BlobAssets
{
    /// <summary>
    /// A classically (UnityEngine.JsonUtility) serializable blob asset reference. Unlike a
    /// BlobAssetReference (which has no proper serializer and thus becomes null) this class
    /// should serialized into a scene or asset file properly.
    /// </summary>
    [Serializable]
    public partial class ClassicallySerializableBlobAsset : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Stored with the data but not read back or checked in this class.
        /// </summary>
        [SerializeField, HideInInspector]
        private ulong _typeHash;

        [SerializeField, HideInInspector]
        private byte[] _data;

        /// <summary>
        /// The first T requested fixes the accessor type. Later requests for another T fail.
        /// </summary>
        private IAccessor _accessor;
        private bool _disposed;

        /// <summary>
        /// Unlike BlobAssetReference, this class cannot be written to and therefore
        /// will always return false.
        /// </summary>
        /// <typeparam name="T">The type of blob asset.</typeparam>
        /// <returns></returns>
        public bool GetCanWrite<T>() where T : struct
        {
            return false;
        }

        /// <summary>
        /// Try and obtain a non-writable but copyable reference for the blob asset of type T.
        /// </summary>
        /// <typeparam name="T">The type of blob asset.</typeparam>
        /// <param name="assetRef">The output blob asset reference.</param>
        /// <returns>True, if the blob reference was obtained, valid and of type T.</returns>
        public bool TryGetBlobAssetReference<T>(out BlobAssetReference<T> assetRef) where T : struct
        {
            // Returns false for a different T, and also when no blob could be built. A missing or
            // empty _data leaves the reference uncreated.
            if (this.TryGetAccessor(out Accessor<T> accessor))
            {
                if (accessor.TryGetBlobAssetReference(out assetRef))
                {
                    return assetRef.IsCreated;
                }
            }

            assetRef = default;
            return false;
        }

        /// <summary>
        /// Reading the blob drops _data, so a blob read before the asset is saved again is written
        /// back into it first.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            if (this._data == null)
                this._accessor?.Serialize();
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Lazily creates the accessor for T on first use.
        /// </summary>
        private bool TryGetAccessor<T>(out Accessor<T> accessor) where T : struct
        {
            if (this._accessor == null)
            {
                this._accessor = accessor = new Accessor<T>(this);
                return true;
            }

            if (this._accessor is Accessor<T> a)
            {
                accessor = a;
                return true;
            }

            accessor = null;
            return false;
        }

        internal class Accessor<T> : IAccessor where T : struct
        {
            private ClassicallySerializableBlobAsset _csbAsset;
            private BlobAssetReference<T> _blobRef;

            public Accessor(ClassicallySerializableBlobAsset csbAsset)
            {
                this._csbAsset = csbAsset;
            }

            private ulong CalcTypeHash()
            {
                return TypeHash.CalculateStableTypeHash(typeof(T));
            }

            /// <summary>
            /// A created reference is cached, so Deserialize runs again only while no reference
            /// exists.
            /// </summary>
            internal bool TryGetBlobAssetReference(out BlobAssetReference<T> blobRef)
            {
                if (this._blobRef.IsCreated || this.Deserialize())
                {
                    blobRef = this._blobRef;
                    return true;
                }

                blobRef = default;
                return false;
            }

            /// <summary>
            /// Writes the blob read earlier back into _data, as it was before it was read.
            /// </summary>
            public unsafe void Serialize()
            {
                if (!this._blobRef.IsCreated)
                    return;
                using (var writer = new MemoryBinaryWriter())
                {
                    writer.Write(this._blobRef);
                    this._csbAsset._data = new Span<byte>(writer.Data, writer.Length).ToArray();
                }
            }

            /// <summary>
            /// Reads the blob once, then drops _data, so this instance cannot rebuild the blob
            /// afterwards; saving writes it back. It returns true even with no data; callers check
            /// IsCreated.
            /// </summary>
            unsafe private bool Deserialize()
            {
                if (this._csbAsset._data != null && _csbAsset._data.Length != 0)
                {
                    fixed (byte* offset = &_csbAsset._data[0])
                    {
                        using (var reader = new Unity.Entities.Serialization.MemoryBinaryReader(offset))
                        {
                            // read the blobAssetReference
                            this._blobRef = reader.Read<T>();
                        }
                    }
                    // free the byte[] since we now have a BlobAssetReference
                    this._csbAsset._data = null;
                }

                return true;
            }
        }
    }
}

namespace Bounce.BlobAssets
{
    public partial class ClassicallySerializableBlobAsset
    {
        /// <summary>
        /// The untyped face of Accessor&lt;T&gt;, so the asset can hold the accessor of whichever
        /// T was asked for first.
        /// </summary>
        internal interface IAccessor
        {
            void Serialize();
        }
    }
}

using Unity.Entities;

namespace Bounce.BlobAssets
{
	// internal, don't use
	// used to access string via pointers
	[MayOnlyLiveInBlobStorage]
	public struct BrBlobString
	{
		/// <summary>
		/// Must stay the only field so the layout matches BlobString for UnsafeUtility.As.
		/// </summary>
		internal BlobArray<char> Data;
		public int Length => this.Data.Length;
		public unsafe string ToString() => new string((char*)this.Data.GetUnsafePtr(), 0, this.Data.Length);
	}
}

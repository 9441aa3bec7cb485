using System.Runtime.CompilerServices;
using Unity.Entities;

namespace Bounce.BlobAssets
{
	/// <summary>
	/// Lets a blob asset that is still being built hold BSR arrays. A BSR array and a BlobArray
	/// have the same layout (the offset from the field's own address to the items, then the item
	/// count), so the builder allocates and patches the BSR field as it does its own arrays.
	/// </summary>
	public static class BlobBuilderBsrExtensions
	{
		public static BlobBuilderArray<T> Allocate<T>(this BlobBuilder builder, ref BSR.Array<T> array, int length) where T : unmanaged
		{
			return builder.Allocate(ref Unsafe.As<BSR.Array<T>, BlobArray<T>>(ref array), length);
		}
	}
}

using System.Runtime.CompilerServices;
using Unity.Entities;

namespace Bounce.BlobAssets
{
	/// <summary>
	/// Lets a blob asset that is still being built hold BSR arrays. A BSR array and a BlobArray
	/// have the same layout (the offset from the field's own address to the items, then the item
	/// count), so the builder allocates and patches the BSR field as it does its own arrays, and a
	/// BSR string as the array of its characters.
	/// </summary>
	public static class BlobBuilderBsrExtensions
	{
		public static BlobBuilderArray<T> Allocate<T>(this BlobBuilder builder, ref BSR.Array<T> array, int length) where T : unmanaged
		{
			return builder.Allocate(ref Unsafe.As<BSR.Array<T>, BlobArray<T>>(ref array), length);
		}

		/// <summary>
		/// Null leaves the string invalid, as BSR.Builder leaves it.
		/// </summary>
		public static void AllocateString(this BlobBuilder builder, ref BSR.String str, string value)
		{
			if (value == null)
				return;
			var chars = builder.Allocate(ref str._chars, value.Length);
			for (int i = 0; i < value.Length; i++)
				chars[i] = value[i];
		}
	}
}

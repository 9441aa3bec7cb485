using Unity.Collections;
using Unity.Entities;
using System.Collections.Generic;

namespace Bounce.BlobAssets
{
	/// <summary>
	/// Helpers for building blobs and viewing blob arrays.
	/// </summary>
	public static class BlobExtensions
	{
		/// <summary>
		/// Assigns val to every element in place, through the builder array's indexer.
		/// </summary>
		public static void Fill<T>(this BlobBuilderArray<T> arr, T val) where T : struct
		{
			var n = arr.Length;
			for(var i = 0; i < n; i++)
			{
				arr[i] = val;
			}
		}

		/// <summary>
		/// Allocates n strings under dst. A null entry in arr is passed straight to AllocateString.
		/// </summary>
		public static BlobBuilderArray<BlobString> ConstructStringArray(this BlobBuilder builder, ref BlobArray<BlobString> dst, IReadOnlyList<string> arr)
		{
			var n = arr.Count;

			var ret = builder.Allocate(ref dst, n);

			for(var i = 0; i < n; i++)
			{
				builder.AllocateString(ref ret[i], arr[i]);
			}

			return ret;
		}

		/// <summary>
		/// The NativeArray aliases blob memory and uses Allocator.None, so it must not be disposed
		/// and is valid only while the blob stays alive.
		/// </summary>
		public static unsafe NativeArray<T> AsTempArray<T>(this ref BlobArray<T> bArr) where T : unmanaged
		{
			var ret = Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(bArr.GetUnsafePtr(), bArr.Length, Unity.Collections.Allocator.None);
#if ENABLE_UNITY_COLLECTIONS_CHECKS
			Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.SetAtomicSafetyHandle(ref ret, Unity.Collections.LowLevel.Unsafe.AtomicSafetyHandle.GetTempMemoryHandle());
#endif
			return ret;
		}
	}
}

/*
 * Builds the view types from Unity blob references, arrays, pointers and strings by taking their
 * raw addresses and lengths. The nested overloads index into the outer array first, then reuse the
 * single-array or string overloads.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;

namespace Bounce.BlobAssets
{
	public static class BlobViewExtensions
	{
		public static BlobView<T> TakeView<T>(this ref BlobAssetReference<T> bref) where T : struct
		{
			unsafe
			{
				return new BlobView<T>(bref.GetUnsafePtr());
			}
		}

		/// <summary>
		/// The root is read as V, with no check that V matches the blob's layout.
		/// </summary>
		public static BlobView<V> TakeViewReinterpret<T, V>(this ref BlobAssetReference<T> bref) where T : struct where V : struct
		{
			unsafe
			{
				return new BlobView<V>(bref.GetUnsafePtr());
			}
		}

		public static BlobView<T> TakeView<T>(this ref BlobPtr<T> bptr) where T : struct
		{
			unsafe
			{
				return new BlobView<T>(bptr.GetUnsafePtr());
			}
		}

		/// <summary>
		/// For a BlobArray&lt;BlobString&gt;, this non-generic overload wins over the generic one
		/// below, so it yields string views.
		/// </summary>
		public static BlobStringArrayView TakeView(this ref BlobArray<BlobString> bref)
		{
			unsafe
			{
				return new BlobStringArrayView(bref.GetUnsafePtr(), bref.Length);
			}
		}

		public static BlobArrayView<T> TakeView<T>(this ref BlobArray<T> bref) where T : struct
		{
			unsafe
			{
				return new BlobArrayView<T>(bref.GetUnsafePtr(), bref.Length);
			}
		}

		public static BlobView<T> TakeView<T>(this ref BlobArray<T> bref, int index) where T : struct
		{
			unsafe
			{
				return new BlobView<T>(UnsafeUtility.AddressOf(ref bref[index]));
			}
		}

		public static BlobArrayView<T> TakeView<T>(this ref BlobArray<BlobArray<T>> bref, int index) where T : struct
		{
			return TakeView(ref bref[index]);
		}
		public static BlobStringView TakeView(this ref BlobArray<BlobString> bref, int index)
		{
			return TakeView(ref bref[index]);
		}

		public static unsafe BlobStringView TakeView(this ref BlobString bstr)
		{
			// Reinterprets the BlobString as BrBlobString to reach its Data pointer, and takes
			// Length from the BlobString itself.
			return new BlobStringView(UnsafeUtility.As<BlobString, BrBlobString>(ref bstr).Data.GetUnsafePtr(), bstr.Length);
		}
	}
}

/*
 * Wraps a pointer to one blob value. Value returns a ref, so reads and writes go straight to blob
 * memory.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;

namespace Bounce.BlobAssets
{
	public struct BlobView<T> where T : struct
	{
		internal unsafe BlobView(void* ptr)
		{
			_ptr = ptr;
			IsCreated = true;
		}

		[NativeDisableUnsafePtrRestriction] private unsafe void* _ptr;
		/// <summary>
		/// Only the constructor sets this to true; a default BlobView keeps false and a null
		/// pointer.
		/// </summary>
		public readonly bool IsCreated;
		public ref T Value
		{
			get
			{
				unsafe
				{
					return ref UnsafeUtility.AsRef<T>(_ptr);
				}
			}
		}
		public unsafe void* GetUnsafePtr() => _ptr;

		public static unsafe BlobView<T> UnsafeCreateFromPtr(void* ptr)
		{
			return new BlobView<T>(ptr);
		}
	}
}

/*
 * Gives typed, indexed access to an array in blob memory through a raw pointer and a length,
 * without copying. Element views and a managed copy are both derived from that same pointer, and
 * the debugger proxy shows the copy.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using System.Diagnostics;

namespace Bounce.BlobAssets
{
	[DebuggerTypeProxy(typeof(BlobArrayViewDebugView<>))]
	[DebuggerDisplayAttribute("Length = {Length}")]
	public struct BlobArrayView<T> where T : struct
	{
		internal unsafe BlobArrayView(void* ptr, int length)
		{
			_ptr = ptr;
			Length = length;
		}

		[NativeDisableUnsafePtrRestriction]
		private unsafe void* _ptr;

		public readonly int Length;

		/// <summary>
		/// The element address is _ptr plus index times the size of T. The index is not checked
		/// against Length, so the caller must keep it in [0, Length).
		/// </summary>
		public unsafe ref T this[int index] => ref UnsafeUtility.ArrayElementAsRef<T>(_ptr, index);

		public unsafe BlobView<T> TakeView(int index) => new BlobView<T>((byte*)_ptr + (UnsafeUtility.SizeOf<T>() * index));

		public unsafe void* GetUnsafePtr() => _ptr;

		public unsafe T[] ToArray()
		{
			var ret = new T[Length];
			if(Length > 0)
			{
				System.Runtime.InteropServices.GCHandle arrayHandle = System.Runtime.InteropServices.GCHandle.Alloc(ret, System.Runtime.InteropServices.GCHandleType.Pinned);

				// Pinning keeps the GC from moving ret while Length times SizeOf<T>() bytes are
				// copied into it.
				UnsafeUtility.MemCpy((void*)arrayHandle.AddrOfPinnedObject(), _ptr, Length * UnsafeUtility.SizeOf<T>());
				arrayHandle.Free();
			}
			return ret;
		}
	}

	public class BlobArrayViewDebugView<T> where T : struct
	{
		private BlobArrayView<T> _view;

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public T[] Items => _view.ToArray();
		private BlobArrayViewDebugView(BlobArrayView<T> view) => _view = view;
	}
}

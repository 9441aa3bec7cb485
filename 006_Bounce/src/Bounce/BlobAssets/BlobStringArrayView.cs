/*
 * Wraps a pointer and a count for an array of BlobString entries in blob memory. It hands out a
 * view of each string by index, or copies the whole array either as views or as managed strings.
 * The debugger proxy shows the copy of views.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using System.Diagnostics;

namespace Bounce.BlobAssets
{
	[DebuggerTypeProxy(typeof(BlobStringArrayViewDebugView))]
	[DebuggerDisplayAttribute("Length = {Length}")]
	public struct BlobStringArrayView
	{
		internal unsafe BlobStringArrayView(void* ptr, int length)
		{
			_ptr = ptr;
			Length = length;
		}

		[NativeDisableUnsafePtrRestriction]
		private unsafe void* _ptr;

		public readonly int Length;

		/// <summary>
		/// Each access reads slot index as a BlobString and builds a fresh BlobStringView from it.
		/// The index is not checked against Length.
		/// </summary>
		public unsafe BlobStringView this[int index] => UnsafeUtility.ArrayElementAsRef<BlobString>(_ptr, index).TakeView();

		public unsafe void* GetUnsafePtr() => _ptr;

		public BlobStringView[] ToArrayOfViews()
		{
			var ret = new BlobStringView[Length];
			System.Runtime.InteropServices.GCHandle arrayHandle = System.Runtime.InteropServices.GCHandle.Alloc(ret, System.Runtime.InteropServices.GCHandleType.Pinned);
			for(int i = 0; i < Length; i++)
			{
				ret[i] = this[i];
			}
			arrayHandle.Free();
			return ret;
		}

		/// <summary>
		/// Each managed string is a copy, so the result stays usable after the blob is released.
		/// The views from ToArrayOfViews point into the blob and do not.
		/// </summary>
		public unsafe string[] ToArrayOfStrings()
		{
			var ret = new string[Length];
			// .NET refuses to pin an array of references; nothing takes its address, so a normal handle does.
			System.Runtime.InteropServices.GCHandle arrayHandle = System.Runtime.InteropServices.GCHandle.Alloc(ret, System.Runtime.InteropServices.GCHandleType.Normal);
			for(int i = 0; i < Length; i++)
			{
				ref var v = ref UnsafeUtility.ArrayElementAsRef<BlobString>(_ptr, i);
				ret[i] = v.ToString();
			}
			arrayHandle.Free();
			return ret;
		}
	}

	public class BlobStringArrayViewDebugView
	{
		private BlobStringArrayView _view;

		[DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
		public BlobStringView[] Items => _view.ToArrayOfViews();
		private BlobStringArrayViewDebugView(BlobStringArrayView view) => _view = view;
	}
}

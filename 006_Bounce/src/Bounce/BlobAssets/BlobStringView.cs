/*
 * Holds a pointer to a run of UTF-16 chars in blob memory together with their count, and copies
 * them into a managed string in ToString.
 */
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using System.Diagnostics;

namespace Bounce.BlobAssets
{
	[DebuggerDisplay("{ToString()}")]
	public struct BlobStringView
	{
		internal unsafe BlobStringView(void* ptr, int length)
		{
			_ptr = ptr;
			Length = length;
		}

		[NativeDisableUnsafePtrRestriction] private unsafe void* _ptr;
		public readonly int Length;

		public unsafe void* GetUnsafePtr() => _ptr;

		public override unsafe string ToString()
		{
			// this.Length is like string.Length, i.e., nchars
			return new string((char*)this._ptr, 0, this.Length);
		}		
	}
}

/*
 * Hands out pinned Matrix4x4 buffers from two pools, one of 128-element and one of 1023-element
 * buffers. Each pool has a head that resets to 0 on the first request in a new frame, so buffers
 * given out in one frame are handed out again in the next. The pools only grow, and Dispose unpins
 * every buffer they hold.
 */
using System.Collections.Generic;
using Bounce;
using UnityEngine;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;

namespace DataModel
{
	//This is a re-usable buffer for passing managed data into unsafe unity code. Has zero allocation.
    public class PerFrameBatchArraysPool : System.IDisposable
    {
	    private int _poolHead1023;
	    private int _poolHead128;
	    
	    private readonly List<TemporaryBatchArray> _arrays1023 = new List<TemporaryBatchArray>(32);
	    private readonly List<TemporaryBatchArray> _arrays128 = new List<TemporaryBatchArray>(32);

	    /// <summary>
	    /// -1 never equals a frame count, so the first request always resets the heads.
	    /// </summary>
	    private int _frame = -1;

	    public PerFrameBatchArraysPool()
	    {
	    }

		public void Dispose()
		{
		    var count = _arrays1023.Count;
		    for (int i = 0; i < count; i++)
		    {
			    _arrays1023[i].Dispose();
		    }
		    _arrays1023.Clear();

		    count = _arrays128.Count;
		    for (int i = 0; i < count; i++)
		    {
			    _arrays128[i].Dispose();
		    }
		    _arrays128.Clear();
	    }

	    public TemporaryBatchArray GetTempBatchArray(int size)
	    {
			BDebug.AssertHard(size <= 1023, "Invalid size for TemporaryBatchArray: {0}", size);
	    	
		    // Because the heads restart at 0 each frame, a buffer must not be kept past the frame
		    // it was obtained in.
		    if (Time.frameCount != _frame)
		    {
			    _poolHead1023 = 0;
			    _poolHead128 = 0;
			    _frame = Time.frameCount;
		    }
		    
		    // Sizes up to 128 use the small pool and 129..1023 the large one; a request for 200
		    // gets a 1023-element buffer. Only the pool depends on size, so a buffer can be larger
		    // than requested.
		    if (size <= 128)
		    {
			    // A new buffer is added only when every existing one is already in use this frame.
			    if (_poolHead128 == _arrays128.Count)
			    {
				    _arrays128.Add(new TemporaryBatchArray(128));
			    }
			    
			    var r1 = _arrays128[_poolHead128];
			    _poolHead128++;
			    return r1;
		    }

		    if (_poolHead1023 == _arrays1023.Count)
		    {
			    _arrays1023.Add(new TemporaryBatchArray(1023));
		    }
		    var r2 = _arrays1023[_poolHead1023];
		    _poolHead1023++;
		    return r2;
	    }
    }

    public struct TemporaryBatchArray : System.IDisposable
    {
	    public readonly Matrix4x4[] AsManagedArray;
	    public readonly NativeArray<Matrix4x4> AsNativeArray;
	    private readonly ulong _gcHandle;
	    /// <summary>
	    /// A default-constructed value has handle 0 and reports false.
	    /// </summary>
	    public bool IsCreated => _gcHandle != 0;
	    
	    public unsafe TemporaryBatchArray(int size)
	    {
		    AsManagedArray = new Matrix4x4[size];
		    // Pinning stops the GC from moving the managed array, so the native view over the same
		    // memory stays valid until Dispose releases the handle. Allocator.None means the
		    // NativeArray does not own that memory.
		    void* ptr = UnsafeUtility.PinGCArrayAndGetDataAddress(AsManagedArray, out _gcHandle);
		    AsNativeArray = NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Matrix4x4>(ptr, size, Allocator.None);
	    }

	    public void Dispose()
	    {
		    UnsafeUtility.ReleaseGCObject(_gcHandle);
	    }
    }
}

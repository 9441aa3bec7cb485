// Stand-in for the OneFrameReadbackBuffer native render plug-in (the GPU-to-CPU readback of the pixel picker): plain, with no GPU
// the staging buffer stays zero (nothing picked), and the fetch event copies it to the caller's result as the plug-in does.
using System;
using System.Runtime.InteropServices;

public static unsafe class OneFrameReadbackBuffer
{
    // Two 64-bit words: the packed pick id and the hit distance bits.
    private const int STAGING_SIZE = 2 * sizeof(ulong);

    private const int EVENT_COPY_TO_STAGING = 0;
    private const int EVENT_FETCH_RESULT = 1;

    public static IntPtr CreateStagingBuffer()
    {
        return (IntPtr)NativeMemory.AllocZeroed(STAGING_SIZE);
    }

    public static void ReleaseStagingBuffer(IntPtr ptr)
    {
        NativeMemory.Free((void*)ptr);
    }

    /// <summary>
    /// The render-thread callback, called as (eventId, data): event 0 gets { gpu buffer, staging }
    /// and would copy the GPU result into staging; event 1 gets { result, staging } and copies
    /// staging into result.
    /// </summary>
    public static IntPtr GetRenderEventFunc()
    {
        return (IntPtr)(delegate* unmanaged<int, IntPtr, void>)&OnRenderEvent;
    }

    [UnmanagedCallersOnly]
    private static void OnRenderEvent(int eventId, IntPtr data)
    {
        var args = (IntPtr*)data;
        switch (eventId)
        {
            case EVENT_COPY_TO_STAGING:
                // No GPU buffer to read here: the staging buffer keeps its zeros.
                break;
            case EVENT_FETCH_RESULT:
                Buffer.MemoryCopy((void*)args[1], (void*)args[0], STAGING_SIZE, STAGING_SIZE);
                break;
        }
    }
}

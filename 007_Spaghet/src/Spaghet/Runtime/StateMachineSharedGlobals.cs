using Spaghet.Compiler;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Spaghet.Runtime
{
    /// <summary>
    /// The globals block every state machine script reads (time at GlobalsHandler.TimeAddress).
    /// Scripts may not store to it.
    /// </summary>
    public class StateMachineSharedGlobals
    {
        public const int Size = 64;

        public NativeList<byte> Globals;

        public StateMachineSharedGlobals(Allocator allocator)
        {
            Globals = new NativeList<byte>(Size, allocator);
            Globals.Resize(Size, NativeArrayOptions.ClearMemory);
        }

        public static unsafe void WriteGlobals(NativeList<byte> globals, float time)
        {
            UnsafeUtility.WriteArrayElement((byte*)globals.GetUnsafePtr() + GlobalsHandler.TimeAddress.Value, 0, time);
        }

        public void Dispose()
        {
            Globals.Dispose();
        }
    }
}

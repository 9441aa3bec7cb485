/*
 * Accumulates compiled ops as raw bytes in a native list while keeping a parallel list of the
 * boxed ops for debugging. GetResults packages both, together with a stack size taken from a
 * StackSlotAllocator. Dispose frees the native buffer.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.Unmanaged;
using Spaghet.Compiler.Ops;
using Unity.Collections;

namespace Spaghet.Compiler
{
    public class CodeWriter : IDisposable
    {
        private NativeList<byte> _compiled;
        
        // Debug representation of _compiled
        private readonly List<Object> _ops = new List<Object>(128);

        public CodeWriter(Allocator allocator)
        {
            _compiled = new NativeList<byte>(allocator);
        }

        public void Dispose()
        {
            _compiled.Dispose();
        }

        /// <summary>
        /// Each op is appended as its raw unmanaged bytes, so the stream's layout follows the
        /// struct layout of T; a boxed copy goes into _ops.
        /// </summary>
        public void Write<T>(T op) where T:unmanaged
        {
            _ops.Add(op);
            _compiled.AddAsBytes(ref op);
        }
        
        public void Write(Address addr)
        {
            // A hard assertion keeps Address.INVALID out of the byte stream.
            BDebug.AssertHard(!addr.Equals(Address.INVALID), "Compiler attempted to write an invalid address to the byte stream");
            _ops.Add(addr);
            _compiled.AddAsBytes(ref addr);
        }

        private byte[] GetAsBytes()
        {
            return _compiled.ToArray();
        }

        public CompileResults GetResults(StackSlotAllocator stackAllocator)
        {
            var (v32StackSize, v128StackSize)  = stackAllocator.GetStackSizesInBytes();
            // Convert.ToUInt16 throws an OverflowException if the combined byte size exceeds
            // 65535.
            var stackSize = Convert.ToUInt16(v32StackSize + v128StackSize);
            return new CompileResults(_ops, GetAsBytes(), stackSize, 0, 0, 0);
        }
    }
}

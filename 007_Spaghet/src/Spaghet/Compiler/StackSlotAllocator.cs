/*
 * Hands out stack addresses for V32 and V128 values from two independent pools, each numbered from
 * zero. Returned slots are kept as holes and reused before any new slot number is issued. The
 * per-size counters never decrease, so the stack sizes reflect the highest slot count ever issued.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler
{
    public class StackSlotAllocator
    {
        private readonly List<Address> _holesV32 = new List<Address>(64);
        private readonly List<Address> _holesV128 = new List<Address>(64);

        private UInt32 _nextSlotV32 = 0;
        private UInt32 _nextSlotV128 = 0;

        public Address GetSlot(SizeCode size)
        {
            switch (size)
            {
            case SizeCode.V32:
                // Example: two V32 requests give slots 0 and 1. Returning 0 and requesting again
                // gives 0 back, and _nextSlotV32 stays at 2.
                if(_holesV32.Count > 0)
                    return LocalUtils.Pop(_holesV32);

                var ret = Address.New(size, LocationCode.Stack, _nextSlotV32);
                _nextSlotV32++;
                return ret;
                
            case SizeCode.V128:
                if(_holesV128.Count > 0)
                    return LocalUtils.Pop(_holesV128);

                var ret128 = Address.New(size, LocationCode.Stack, _nextSlotV128);
                _nextSlotV128++;
                return ret128;
            default:
                throw new Exception("Invalid SizeCode:" + size.ToString());
            }
        }
        /// <summary>
        /// The address's own size code picks the pool it goes back to.
        /// </summary>
        public void ReturnSlot(Address addr)
        {
            switch (addr.Size)
            {
            case SizeCode.V32:
                _holesV32.Add(addr);
                break;
            case SizeCode.V128:
                _holesV128.Add(addr);
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
        }

        public (UInt32 v32Size, UInt32 v128Size) GetStackSizesInItems()
        {
            return (_nextSlotV32, _nextSlotV128);
        }
        
        public unsafe (int v32SizeInBytes, int v128SizeInBytes) GetStackSizesInBytes()
        {
            // Byte sizes are slot counts times the struct size of each kind, so n V32 slots take n
            // * sizeof(V32) bytes.
            return ((int)(_nextSlotV32 * sizeof(V32)), (int)(_nextSlotV128 * sizeof(V128)));
        }
    }
}

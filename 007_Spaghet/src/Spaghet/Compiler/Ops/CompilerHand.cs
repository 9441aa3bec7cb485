/*
 * Serializes unmanaged op structs into a native byte stream. Each written item and its starting
 * byte offset are kept in two parallel lists. Encoding fixes the bit layouts: a 16-bit byte code
 * with the op code in the high byte and an argument count in the low byte, and a 32-bit Address
 * with a 2-bit location code, a 1-bit size code and a 24-bit value. Callers write ops and their
 * operands through HandCompiler in order, then call GetResults. GetResults rewrites every YieldTo
 * jump target from an item index to a byte offset before copying the bytes out.
 */
using System;
using System.Collections.Generic;
using Bounce;
using Bounce.Unmanaged;
using Unity.Collections;
using UnityEngine;
using Convert = System.Convert;
using Debug = UnityEngine.Debug;
using static Spaghet.Compiler.Ops.Encoding;

namespace Spaghet.Compiler.Ops
{
    /// <summary>
    /// Accumulates the program one item at a time. Every Write appends to _positions, _ops and
    /// _data together, so index i in both lists names the i-th item written, whether it is an op,
    /// an address or a jump target. _positions[i] is where that item's bytes start. The class owns
    /// native memory, so Dispose must be called once the results have been taken.
    /// </summary>
    public class HandCompiler : IDisposable
    {
        /// <summary>
        /// Items are appended back to back with no separators or type tags. Reading the stream back
        /// depends on knowing each item's type and size.
        /// </summary>
        NativeList<byte> _data;
        /// <summary>
        /// Passed into the results through Convert.ToUInt16, which throws OverflowException if the
        /// value is negative or above 65535.
        /// </summary>
        int _stackSize;

        /// <summary>
        /// Boxed copies of each written item, in write order. ConvertJumpsFromOpToByteBased scans
        /// them by type to find YieldTo ops and reads their ArgCount.
        /// </summary>
        readonly List<object> _ops = new List<object>();
        /// <summary>
        /// Byte offset in _data where each item in _ops begins. A JumpTarget's InstructionIndex is
        /// an index into this list.
        /// </summary>
        readonly List<int> _positions = new List<int>();

        public HandCompiler(Allocator allocator, int stackSize)
        {
            // 100 is only the initial byte capacity; the list grows as items are appended.
            _data = new NativeList<byte>(100, allocator);
            _stackSize = stackSize;
        }

        public void Dispose()
        {
            _data.Dispose();
        }

        /// <summary>
        /// The offset is recorded before the bytes are appended, so it marks the item's first byte.
        /// Example: after writing two items of 6 and 8 bytes, _positions holds 0 and 6, and the
        /// next item will be recorded at 14. When the argument is an Address, C# picks the
        /// non-generic overload below instead, which adds the validity check.
        /// </summary>
        public void Write<T>(T op) where T : unmanaged
        {
            _positions.Add(_data.Length);
            _ops.Add(op);
            _data.AddAsBytes(ref op);
        }

        /* Note: this is pretty fragile. We rely on the fact that all ops contain unmanaged data, that the
         * unmanaged data is stored as bytes in the same order they are specified and that an address is 32 bits
         *
         * If those constraints are not respected, BAD STUFF WILL HAPPEN
         */
        public void Write(Address addr)
        {
            // INVALID has every bit set, so it would decode like an ordinary address. The
            // assertion stops it from reaching the stream.
            BDebug.AssertHard(!addr.Equals(Address.INVALID), "Hand compiler attempted to write an invalid address to the byte stream");
            _positions.Add(_data.Length);
            _ops.Add(addr);
            _data.AddAsBytes(ref addr);
        }

        /// <summary>
        /// For each YieldTo, its ArgCount JumpTargets are expected to sit directly after its bytes.
        /// Each one is read back, its ByteOffset is set from _positions at its InstructionIndex,
        /// and it is written back in place. InstructionIndex is never changed, so running this pass
        /// again produces the same bytes. Example: a target with InstructionIndex 3 when _positions
        /// is [0, 6, 14, 22] gets ByteOffset 22.
        /// </summary>
        unsafe void ConvertJumpsFromOpToByteBased()
        {
            var opCount = _ops.Count;

            for (var opIndex = 0; opIndex < opCount; opIndex++)
            {
                var rawOp = _ops[opIndex];
                // Only YieldTo items carry jump targets; every other item is left untouched.
                if (rawOp is YieldTo op)
                {
                    int opPosition = _positions[opIndex];
                    // The first target starts right after the YieldTo struct's own bytes. Each
                    // following target is sizeof(JumpTarget), 4 bytes for its two ushorts, further
                    // on.
                    var argPosition = opPosition + sizeof(YieldTo);

                    // The count comes from the boxed YieldTo in _ops, not from the bytes being
                    // rewritten.
                    for (int j = 0; j < op.ArgCount; j++)
                    {
                        var jumpTarget = _data.ReadFromBytes<JumpTarget>(argPosition);
                        // InstructionIndex counts every written item, not only ops, because it
                        // indexes _positions. The byte offset must fit in a ushort for the cast to
                        // keep it.
                        jumpTarget.ByteOffset = (ushort)_positions[jumpTarget.InstructionIndex]; // Op index to Byte offset
                        _data.WriteAsBytes(jumpTarget, argPosition);
                        argPosition += sizeof(JumpTarget);
                    }
                }
            }
        }

        /// <summary>
        /// startingOpIndex must name a YieldTo item. Any other item logs an error and returns null,
        /// and an index past the end throws from the List indexer. The start is passed both as an
        /// item index and as its byte offset; the offset goes through Convert.ToUInt16, which
        /// throws if it exceeds 65535. Jumps are rewritten inside _data itself, so they stay
        /// converted after this call.
        /// </summary>
        public CompileResults GetResults(ushort startingOpIndex, ushort startingStateCode)
        {
            var startingOp = _ops[startingOpIndex];
            if (startingOp is YieldTo)
            {
                // The conversion must run before ToArray copies the bytes. Converting afterwards
                // would leave the returned array holding item indices instead of byte offsets.
                ConvertJumpsFromOpToByteBased();

                return new CompileResults(
                    _ops,
                    _data.ToArray(),
                    Convert.ToUInt16(_stackSize),
                    startingOpIndex,
                    Convert.ToUInt16(_positions[startingOpIndex]),
                    startingStateCode);
            }
            Debug.LogError($"startingOpIndex is {startingOpIndex} which is not a yield.Instead {startingOp} was found.");
            return null;
        }
    }

    /// <summary>
    /// Holds the bit-layout constants shared by the op structs and Address. A byte code is 16 bits:
    /// bits 8–15 hold the op code, and bits 0–7 hold the operand count for ops that take a variable
    /// number of operands.
    /// </summary>
    public static class Encoding
    {
        /// <summary>
        /// Together with the 2-bit location code, these three bits sit at the top of the 32-bit
        /// address.
        /// </summary>
        public const int SizeOfSizeCodeInBits = 1;
        public const int SizeOfLocationCodeInBits = 2;

        /* This is the address how it is stored within the encoded instructions */
        public const byte SizeCodeMask = 0b0001;
        public const int SizeOfAddressInBits = 32;
        /// <summary>
        /// 32 − 2 = 30, so the location code occupies bits 30 and 31.
        /// </summary>
        public const int AddressLocationCodeOffset = SizeOfAddressInBits - SizeOfLocationCodeInBits;
        /// <summary>
        /// 30 − 1 = 29, so the size code sits in bit 29, just below the location code. Bits 24–28
        /// stay zero for addresses built by New.
        /// </summary>
        public const int AddressSizeCodeOffset = AddressLocationCodeOffset - SizeOfSizeCodeInBits;
        /// <summary>
        /// The low 24 bits carry the slot index or byte offset, so the largest storable value is
        /// 16,777,215.
        /// </summary>
        public const uint AddressValueMask = 0xffffff;
        /// <summary>
        /// The top 8 bits cover the location code, the size code and five bits left at zero. New
        /// requires the value to leave all of them clear.
        /// </summary>
        public const uint AddressReservedMask = 0xff000000;

        public const int ByteCodeSizeinBits = 16;

        public const int OpCodeSizeinBits = 8;
        /// <summary>
        /// 16 − 8 = 8, so the op code is the high byte.
        /// </summary>
        public const int OpCodeOffset = ByteCodeSizeinBits - OpCodeSizeinBits;
        /// <summary>
        /// Selects bits 8–15, matching OpCodeOffset.
        /// </summary>
        public const ushort OpCodeMask = 0xff00;

        public const ushort ByteCodeSizeCodeOffset = 0;
        /// <summary>
        /// Fills the 8-bit count field selected by ArgCountMask exactly. The variadic Op factories
        /// assert against it before packing.
        /// </summary>
        public const int MaxArgCount = 255;
        public const ushort ArgCountMask = 0xff;
        public const ushort ArgCountOffset = 0;

        /// <summary>
        /// Example: byte code 0x0101 masks to 0x0100 and shifts down to op code 1. The result is at
        /// most 255, so Convert.ToByte cannot throw here.
        /// </summary>
        [Unity.Burst.BurstCompile(CompileSynchronously = true)]
        public static byte OpCode(ushort byteCode) => Convert.ToByte((byteCode & OpCodeMask) >> OpCodeOffset);
    }
    /// <summary>
    /// Two ushorts, 4 bytes in the stream, expected to follow a YieldTo as its arguments.
    /// InstructionIndex names a written item. ByteOffset starts as the same number, and
    /// HandCompiler.ConvertJumpsFromOpToByteBased later overwrites it with that item's byte offset.
    /// </summary>
    public struct JumpTarget
    {
        public ushort ByteOffset;
        /// <summary>
        /// Readonly, so the conversion pass can always recover the original item index, even after
        /// ByteOffset has been rewritten.
        /// </summary>
        public readonly ushort InstructionIndex;

        JumpTarget(ushort targetInstructionIndex)
        {
            InstructionIndex = targetInstructionIndex;
            // The index stands in as a placeholder offset until the conversion pass replaces it.
            ByteOffset = targetInstructionIndex;
        }

        public static JumpTarget From(ushort targetInstructionIndex)
        {
            return new JumpTarget(targetInstructionIndex);
        }
    }
    // We pack the location and size information into the 3 most significant bits;
    // the actual value lives in the lowest 24 bits
    public struct Address : IEquatable<Address>
    {
        /// <summary>
        /// Built through the private constructor, so it bypasses New's reserved-bit assertion. With
        /// every bit set it decodes to location bits 11, size bit 1 and value 0xffffff.
        /// HandCompiler.Write(Address) refuses it.
        /// </summary>
        public static readonly Address INVALID = new Address(uint.MaxValue);

        /// <summary>
        /// The location, size and value live together in this one word. Equality and the bytes
        /// written to the stream both use it whole.
        /// </summary>
        readonly uint Val;

        /// <summary>
        /// Example: New with size code 1, location code 2 and value 5 packs to 0xA0000005. Location
        /// shifts right by 30 to get 2. Size shifts right by 29 to get 0b101 and masks it to 1.
        /// Value masks the low 24 bits to get 5.
        /// </summary>
        public uint Value => Val & AddressValueMask;
        public LocationCode Location => (LocationCode)(Val >> AddressLocationCodeOffset);
        public SizeCode Size => (SizeCode)((Val >> AddressSizeCodeOffset) & SizeCodeMask);

        Address(uint val)
        {
            Val = val;
        }

        /// <summary>
        /// The size code must be 0 or 1 and the location code 0 to 3. A larger size would spill
        /// into the location bits, and a larger location would not fit above bit 30.
        /// </summary>
        public static Address New(SizeCode size, LocationCode location, uint val)
        {
            // Any bit in the top byte would overwrite the location and size codes, so the value is
            // limited to 24 bits.
            BDebug.AssertHard((val & AddressReservedMask ) == 0, "Address value was using the last byte of the value");

            var addr = (uint) location << AddressLocationCodeOffset
                       | (uint) size << AddressSizeCodeOffset
                       | val;

            return new Address(addr);
        }

        /// <summary>
        /// Compares the whole packed word, so two addresses differ if their value, size or location
        /// differ.
        /// </summary>
        public bool Equals(Address other)
        {
            return Val == other.Val;
        }

        /// <summary>
        /// Only stack addresses change; other locations return as they are. For a stack address the
        /// slot index becomes a byte offset. V32 slots are placed after offsets.Item2 V128 slots,
        /// while V128 slots are counted from zero. Example: a V32 at slot 3 with Item2 = 2 becomes
        /// 3 * sizeof(V32) + 2 * sizeof(V128). The result goes back through New, so it must stay
        /// under 2^24 or the assertion fires.
        /// </summary>
        public unsafe Address ToByteOffsets((uint, uint) offsets)
        {
            if (Location == LocationCode.Stack)
            {
                switch (Size)
                {
                    // Keeps the same size and location codes, so only the 24-bit value changes.
                    case SizeCode.V32: return New(Size, Location, (uint)(Value * sizeof(V32) + offsets.Item2 * sizeof(V128)));
                    case SizeCode.V128: return New(Size, Location, (uint)(Value * sizeof(V128)));
                    default: throw new Exception("BUG: Invalid SizeCode: " + Size);
                }
            }
            return this;
        }
    }

    
    /// <summary>
    /// Holds only a byte code, so it takes 2 bytes in the stream.
    /// </summary>
    public struct NoOp
    {
        public readonly ushort ByteCode;
        
        public byte OpCode => Encoding.OpCode(ByteCode);
        
        NoOp(ushort byteCode) => ByteCode = byteCode;

        /// <summary>
        /// Builds a fresh value on every access, with no state behind it.
        /// </summary>
        public static NoOp Op => new NoOp(OpCodes.AsByteCodes.NoOp);
    }

    
    /// <summary>
    /// Fields reach the stream in declaration order: byte code, constant, then destination address.
    /// </summary>
    public struct Literal32
    {
        public readonly ushort ByteCode;
        public readonly V32 Value;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        Literal32(ushort byteCode, V32 value, Address destination)
        {
            ByteCode = byteCode;
            Value = value;
            Destination = destination;
        }

        public static Literal32 Op(V32 value, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.SizedLiteral;
            return new Literal32(byteCode, value, destination);
        }
    }

    
    /// <summary>
    /// Same shape as Literal32 but carries a V128 constant.
    /// </summary>
    public struct Literal128
    {
        public readonly ushort ByteCode;
        public readonly V128 Value;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        Literal128(ushort byteCode, V128 value, Address destination)
        {
            ByteCode = byteCode;
            Value = value;
            Destination = destination;
        }

        public static Literal128 Op(V128 value, Address destination)
        {
            // The byte code is written as a number rather than an OpCodes constant. It encodes op
            // code 1 in the high byte and 1 in the low byte.
            const ushort byteCode = 0x0101;
            return new Literal128(byteCode, value, destination);
        }
    }

    
    /// <summary>
    /// Like NoOp, it holds a byte code alone.
    /// </summary>
    public struct End
    {
        public readonly ushort ByteCode;
        public byte OpCode => Encoding.OpCode(ByteCode);

        End(ushort byteCode) => ByteCode = byteCode;

        public static End Op => new End(OpCodes.AsByteCodes.End);
    }


    // Packing Ops ////////////////////////////////////////////////////////////

    


    
    public struct Pack3V32IntoV128
    {
        /// <summary>
        /// The three source addresses precede the destination in the stream, in field order.
        /// </summary>
        public readonly ushort ByteCode;
        
        public readonly Address Address0;
        public readonly Address Address1;
        public readonly Address Address2;
        
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        Pack3V32IntoV128(ushort byteCode, Address address0, Address address1, Address address2, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Address2 = address2;
            Destination = destination;
        }

        public static Pack3V32IntoV128 Op(Address address0, Address address1, Address address2, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.Pack3V32IntoV128;
            return new Pack3V32IntoV128(byteCode, address0, address1, address2, destination);
        }
    }

    
    public struct PackV32IntoV128
    {
        /// <summary>
        /// One source address followed by the destination.
        /// </summary>
        public readonly ushort ByteCode;
        
        public readonly Address Address0;
        
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        PackV32IntoV128(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static PackV32IntoV128 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.PackV32IntoV128;
            return new PackV32IntoV128(byteCode, address0, destination);
        }
    }


    // Conversion Ops ////////////////////////////////////////////////////////////
    
    public struct ConvertIntToFloat
    {
        public readonly ushort ByteCode;

        /// <summary>
        /// Destination is declared before Address0, so the destination precedes the source in the
        /// stream, even though Op takes the source first.
        /// </summary>
        public readonly Address Destination;
        public readonly Address Address0;
        
        public byte OpCode => Encoding.OpCode(ByteCode);
        
        ConvertIntToFloat(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }
        
        public static ConvertIntToFloat Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.ConvertIntToFloat;
            return new ConvertIntToFloat(byteCode, address0, destination);
        }
    }
    
    public struct ConvertInt3ToFloat3
    {
        public readonly ushort ByteCode;

        /// <summary>
        /// Same field order as ConvertIntToFloat: the destination comes before the source in the
        /// bytes.
        /// </summary>
        public readonly Address Destination;
        public readonly Address Address0;
        
        public byte OpCode => Encoding.OpCode(ByteCode);
        
        ConvertInt3ToFloat3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }
        
        public static ConvertInt3ToFloat3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.ConvertInt3ToFloat3;
            return new ConvertInt3ToFloat3(byteCode, address0, destination);
        }
    }
    
    
    
    public struct CallFunction
    {
        /// <summary>
        /// Only the return destination is a field here; the argument count lives in the low byte of
        /// the byte code.
        /// </summary>
        public readonly ushort ByteCode;
        
        public readonly Address ReturnValueDestination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        /// <summary>
        /// ArgCountOffset is 0, so the shift leaves the masked low byte unchanged.
        /// </summary>
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        CallFunction(ushort byteCode, Address returnValueDestination)
        {
            ByteCode = byteCode;
            ReturnValueDestination = returnValueDestination;
        }
        
        /// <summary>
        /// Example: argCount 3 is masked to 0x03 and ORed into the low byte, and ArgCount later
        /// reads 3 back. The assertion checks only the upper bound of 255.
        /// </summary>
        public static CallFunction Op(int argCount, Address returnValueDestination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.CallFunction | ((ushort)argCount & Encoding.ArgCountMask));
            return new CallFunction(byteCode, returnValueDestination);
        }
    }


    // Operator Ops ////////////////////////////////////////////////////////////

    public struct AddNInts
    {
        /// <summary>
        /// The variadic arithmetic ops from here on carry only a destination. Their operand
        /// addresses are not fields; the operand count sits in the byte code's low byte.
        /// </summary>
        public readonly ushort ByteCode;
        
        public readonly Address Destination;
        
        public byte OpCode => Encoding.OpCode(ByteCode);
        /// <summary>
        /// Reads back the count packed by Op. Example: byte code low byte 0x02 gives 2.
        /// </summary>
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        AddNInts(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }
        
        public static AddNInts Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            // The count is masked to 8 bits before the OR, so it cannot disturb the op code in the
            // high byte.
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.AddNInts | ((ushort)argCount & Encoding.ArgCountMask));
            return new AddNInts(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as AddNInts, with a float op code.
    /// </summary>
    public struct AddNFloats
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        AddNFloats(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static AddNFloats Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.AddNFloats | (argCount & Encoding.ArgCountMask));
            return new AddNFloats(byteCode, destination);
        }
    }
    
    /// <summary>
    /// Same layout and count packing as AddNInts, with an int3 op code.
    /// </summary>
    public struct AddNInt3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        AddNInt3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static AddNInt3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.AddNInt3s | (argCount & Encoding.ArgCountMask));
            return new AddNInt3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as AddNInts, with a float3 op code.
    /// </summary>
    public struct AddNFloat3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        AddNFloat3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static AddNFloat3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.AddNFloat3s | (argCount & Encoding.ArgCountMask));
            return new AddNFloat3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Subtraction counterpart of AddNInts; it packs the count the same way.
    /// </summary>
    public struct SubtractNInts
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        SubtractNInts(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static SubtractNInts Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            // Here the masked count is cast to ushort before the OR; the packed result is the same
            // as in the other factories.
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.SubtractNInts | (ushort)(argCount & Encoding.ArgCountMask));
            return new SubtractNInts(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as SubtractNInts, for floats.
    /// </summary>
    public struct SubtractNFloats
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        SubtractNFloats(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static SubtractNFloats Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.SubtractNFloats | (argCount & Encoding.ArgCountMask));
            return new SubtractNFloats(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as SubtractNInts, for int3 values.
    /// </summary>
    public struct SubtractNInt3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        SubtractNInt3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static SubtractNInt3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.SubtractNInt3s | (argCount & Encoding.ArgCountMask));
            return new SubtractNInt3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as SubtractNInts, for float3 values.
    /// </summary>
    public struct SubtractNFloat3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        SubtractNFloat3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static SubtractNFloat3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.SubtractNFloat3s | (argCount & Encoding.ArgCountMask));
            return new SubtractNFloat3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Multiplication counterpart of AddNInts; it has only a destination and a packed count.
    /// </summary>
    public struct MultiplyNInts
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;
        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        MultiplyNInts(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static MultiplyNInts Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.MultiplyNInts | (ushort)(argCount & Encoding.ArgCountMask));
            return new MultiplyNInts(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as MultiplyNInts, for floats.
    /// </summary>
    public struct MultiplyNFloats
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        MultiplyNFloats(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static MultiplyNFloats Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.MultiplyNFloats | (argCount & Encoding.ArgCountMask));
            return new MultiplyNFloats(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as MultiplyNInts, for int3 values.
    /// </summary>
    public struct MultiplyNInt3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        MultiplyNInt3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static MultiplyNInt3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.MultiplyNInt3s | (argCount & Encoding.ArgCountMask));
            return new MultiplyNInt3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Same layout and count packing as MultiplyNInts, for float3 values.
    /// </summary>
    public struct MultiplyNFloat3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        MultiplyNFloat3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static MultiplyNFloat3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.MultiplyNFloat3s | (argCount & Encoding.ArgCountMask));
            return new MultiplyNFloat3s(byteCode, destination);
        }
    }

    /// <summary>
    /// Division has only float variants here; the layout matches the other variadic ops.
    /// </summary>
    public struct DivideNFloats
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        DivideNFloats(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static DivideNFloats Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.DivideNFloats | (argCount & Encoding.ArgCountMask));
            return new DivideNFloats(byteCode, destination);
        }
    }

    /// <summary>
    /// Float3 division, with the same layout and count packing.
    /// </summary>
    public struct DivideNFloat3s
    {
        public readonly ushort ByteCode;

        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);
        public byte ArgCount => Convert.ToByte((ByteCode & ArgCountMask) >> ArgCountOffset);

        DivideNFloat3s(ushort byteCode, Address destination)
        {
            ByteCode = byteCode;
            Destination = destination;
        }

        public static DivideNFloat3s Op(int argCount, Address destination)
        {
            BDebug.AssertHard(argCount <= Ops.Encoding.MaxArgCount);
            var byteCode = Convert.ToUInt16(OpCodes.AsByteCodes.DivideNFloat3s | (argCount & Encoding.ArgCountMask));
            return new DivideNFloat3s(byteCode, destination);
        }
    }

    // Math Ops ////////////////////////////////////////////////////////////
    public struct AbsInt
    {
        /// <summary>
        /// The math ops from here on have fixed operands carried as fields. For single-input ops
        /// the source address comes first, then the destination.
        /// </summary>
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        AbsInt(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static AbsInt Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.AbsInt;
            return new AbsInt(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as AbsInt: a byte code, a source, then a destination.
    /// </summary>
    public struct AbsFloat
    {
        public readonly ushort ByteCode;
        
        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        AbsFloat(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static AbsFloat Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.AbsFloat;
            return new AbsFloat(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as AbsInt, for int3 values.
    /// </summary>
    public struct AbsInt3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        AbsInt3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static AbsInt3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.AbsInt3;
            return new AbsInt3(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as AbsInt, for float3 values.
    /// </summary>
    public struct AbsFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        AbsFloat3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static AbsFloat3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.AbsFloat3;
            return new AbsFloat3(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Two inputs and two outputs. They go into the stream as Address0, Address1, Destination0,
    /// Destination1, in that order.
    /// </summary>
    public struct MinMaxInt
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;

        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        MinMaxInt(ushort byteCode, Address address0, Address address1, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static MinMaxInt Op(Address address0, Address address1, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.MinMaxInt;
            return new MinMaxInt(byteCode, address0, address1, destination0, destination1);
        }
    }

    /// <summary>
    /// Same four-address layout as MinMaxInt, for floats.
    /// </summary>
    public struct MinMaxFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;

        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        MinMaxFloat(ushort byteCode, Address address0, Address address1, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static MinMaxFloat Op(Address address0, Address address1, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.MinMaxFloat;
            return new MinMaxFloat(byteCode, address0, address1, destination0, destination1);
        }
    }

    /// <summary>
    /// Same four-address layout as MinMaxInt, for int3 values.
    /// </summary>
    public struct MinMaxInt3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;

        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        MinMaxInt3(ushort byteCode, Address address0, Address address1, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static MinMaxInt3 Op(Address address0, Address address1, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.MinMaxInt3;
            return new MinMaxInt3(byteCode, address0, address1, destination0, destination1);
        }
    }

    /// <summary>
    /// Same four-address layout as MinMaxInt, for float3 values.
    /// </summary>
    public struct MinMaxFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;

        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        MinMaxFloat3(ushort byteCode, Address address0, Address address1, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static MinMaxFloat3 Op(Address address0, Address address1, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.MinMaxFloat3;
            return new MinMaxFloat3(byteCode, address0, address1, destination0, destination1);
        }
    }

    /// <summary>
    /// One input and two outputs, written as Address0, Destination0, Destination1.
    /// </summary>
    public struct SinCosFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        SinCosFloat(ushort byteCode, Address address0, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static SinCosFloat Op(Address address0, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.SinCosFloat;
            return new SinCosFloat(byteCode, address0, destination0, destination1);
        }
    }

    /// <summary>
    /// Same one-input, two-output layout as SinCosFloat, for float3 values.
    /// </summary>
    public struct SinCosFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination0;
        public readonly Address Destination1;

        public byte OpCode => Encoding.OpCode(ByteCode);

        SinCosFloat3(ushort byteCode, Address address0, Address destination0, Address destination1)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination0 = destination0;
            Destination1 = destination1;
        }

        public static SinCosFloat3 Op(Address address0, Address destination0, Address destination1)
        {
            const ushort byteCode = OpCodes.AsByteCodes.SinCosFloat3;
            return new SinCosFloat3(byteCode, address0, destination0, destination1);
        }
    }

    /// <summary>
    /// A byte code followed by a source and a destination, like AbsFloat.
    /// </summary>
    public struct CeilFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        CeilFloat(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static CeilFloat Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.CeilFloat;
            return new CeilFloat(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as CeilFloat, for float3 values.
    /// </summary>
    public struct CeilFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        CeilFloat3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static CeilFloat3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.CeilFloat3;
            return new CeilFloat3(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// A byte code followed by a source and a destination, like CeilFloat.
    /// </summary>
    public struct FloorFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        FloorFloat(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static FloorFloat Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.FloorFloat;
            return new FloorFloat(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as FloorFloat, for float3 values.
    /// </summary>
    public struct FloorFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        FloorFloat3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static FloorFloat3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.FloorFloat3;
            return new FloorFloat3(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// A byte code followed by a source and a destination, like FloorFloat.
    /// </summary>
    public struct RoundFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        RoundFloat(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static RoundFloat Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.RoundFloat;
            return new RoundFloat(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Same layout as RoundFloat, for float3 values.
    /// </summary>
    public struct RoundFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        RoundFloat3(ushort byteCode, Address address0, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Destination = destination;
        }

        public static RoundFloat3 Op(Address address0, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.RoundFloat3;
            return new RoundFloat3(byteCode, address0, destination);
        }
    }

    /// <summary>
    /// Three inputs then one destination, written in field order.
    /// </summary>
    public struct ClampFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;
        public readonly Address Address2;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        ClampFloat(ushort byteCode, Address address0, Address address1, Address address2, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Address2 = address2;
            Destination = destination;
        }

        public static ClampFloat Op(Address address0, Address address1, Address address2, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.ClampFloat;
            return new ClampFloat(byteCode, address0, address1, address2, destination);
        }
    }

    /// <summary>
    /// Same three-input layout as ClampFloat, for float3 values.
    /// </summary>
    public struct ClampFloat3
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;
        public readonly Address Address2;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        ClampFloat3(ushort byteCode, Address address0, Address address1, Address address2, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Address2 = address2;
            Destination = destination;
        }

        public static ClampFloat3 Op(Address address0, Address address1, Address address2, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.ClampFloat3;
            return new ClampFloat3(byteCode, address0, address1, address2, destination);
        }
    }

    /// <summary>
    /// Five input addresses and a destination follow the byte code in field order. Op takes them in
    /// the same order, so argument position decides where each address lands in the stream.
    /// </summary>
    public struct RemapFloat
    {
        public readonly ushort ByteCode;

        public readonly Address Address0;
        public readonly Address Address1;
        public readonly Address Address2;
        public readonly Address Address3;
        public readonly Address Address4;
        public readonly Address Destination;

        public byte OpCode => Encoding.OpCode(ByteCode);

        RemapFloat(ushort byteCode, Address address0, Address address1, Address address2, Address address3, Address address4, Address destination)
        {
            ByteCode = byteCode;
            Address0 = address0;
            Address1 = address1;
            Address2 = address2;
            Address3 = address3;
            Address4 = address4;
            Destination = destination;
        }

        public static RemapFloat Op(Address address0, Address address1, Address address2, Address address3, Address address4, Address destination)
        {
            const ushort byteCode = OpCodes.AsByteCodes.RemapFloat;
            return new RemapFloat(byteCode, address0, address1, address2, address3, address4, destination);
        }
    }
}

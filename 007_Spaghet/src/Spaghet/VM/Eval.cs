/*
 * Interprets one script's bytecode, reading operands from a read-only globals buffer, a raw stack
 * or per-script private state, and writing results to the stack, private state or output transform
 * records. DispatchEval restores the read head and instruction index from the previous
 * ExecutionState, peeks each opcode and passes the head by reference to one Eval function. That
 * function reads its instruction record and any inline operands, moves the head past them, and
 * reports a bool plus an ExecutionResultCode. The first false return ends the loop. The head
 * offset, index and state code are then returned so a later call can resume, and after a yield
 * resumeCode picks the jump target.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BSR;
using Bounce.Animation;
using Bounce.Unmanaged;
using Spaghet.Compiler.Ops;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using static Bounce.Mathematics.Random;
using Address = Spaghet.Compiler.Ops.Address;
using SizeCode = Spaghet.Compiler.Ops.SizeCode;

namespace Spaghet.VM
{
    public static partial class Eval
    {
        #region Helpers

        /// <summary>
        /// Reads the first two bytes at the head as the bytecode without moving the head. The Eval
        /// function chosen from it can then read its whole instruction record starting at the same
        /// position.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        public static unsafe ushort PeekByteCode(byte* instructionReadHead) => *(ushort*)instructionReadHead;

        /// <summary>
        /// Keeps only the lowest bit of the bytecode and casts it to SizeCode, so a bytecode of
        /// 0x0031 gives 1 and 0x0030 gives 0. The remaining bits are left for Encoding.OpCode to
        /// interpret.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        public static SizeCode ByteCodeSizeCode(ushort byteCode) => (SizeCode)(byteCode & 0b1);

        /// <summary>
        /// Reads a T from the region named by the address's Location, using address.Value as a byte
        /// offset into that region. It returns false with a failure code when the read cannot be
        /// done, and true with Success otherwise. Every Eval function returns false at once on a
        /// failed load, which ends DispatchEval's loop before anything is stored.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        public static unsafe bool
            LoadFrom<T>(Address address, byte* stack, ref PrivateState privateState,
                NativeArray<byte> globals, out T value, out ExecutionResultCode resCode)
            where T : unmanaged
        {
            // Location chooses one of three memory regions; each case below interprets
            // address.Value as a byte offset into its own region.
            switch (address.Location)
            {
                case LocationCode.Global:
                    // Rejects negative offsets and any read whose last byte would fall past the
                    // end of the globals. With 64 bytes of globals, a 4-byte float at offset 60
                    // passes (60 + 4 = 64), but one at offset 62 fails.
                    if ((long)address.Value < 0 ||
                        (long)address.Value + UnsafeUtility.SizeOf<T>() > globals.Length)
                    {
                        // A rejected global read zeroes the out value and reports
                        // UnknownLocationCode, the same code used for an unknown region.
                        value = default;
                        resCode = ExecutionResultCode.UnknownLocationCode;
                        return false;
                    }
                    // Reinterprets the bytes at the checked offset as T in place. StoreTo never
                    // writes to this buffer, so a read-only pointer is enough here.
                    value = UnsafeUtility.AsRef<T>((byte*)globals.GetUnsafeReadOnlyPtr() + address.Value);
                    resCode = ExecutionResultCode.Success;
                    return true;
                case LocationCode.Stack:
                    // Stack offsets are taken from the stack pointer the caller passed into
                    // DispatchEval.
                    value = UnsafeUtility.AsRef<T>(stack + address.Value);
                    resCode = ExecutionResultCode.Success;
                    return true;
                case LocationCode.Private:
                    // Private reads go through PrivateState's own byte-offset accessor instead of
                    // pointer arithmetic.
                    value = privateState.GetAtByteOffset<T>(address.Value);
                    resCode = ExecutionResultCode.Success;
                    return true;
                // Any other location fails. The out value is still assigned, as the out parameter
                // requires.
                default:
                    value = default;
                    resCode = ExecutionResultCode.UnknownLocationCode;
                    return false;
            }
        }

        /// <summary>
        /// Writes value at the address's byte offset in the stack or in private state, following
        /// the same location switch as LoadFrom. The value is taken by ref, so callers keep each
        /// result in a local and hand it straight to the copy routines.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        public static unsafe bool
            StoreTo<T>(Address address, byte* stack, ref PrivateState privateState, NativeArray<byte> globals,
                ref T value, out ExecutionResultCode resCode)
            where T : unmanaged
        {
            switch (address.Location)
            {
                case LocationCode.Global:
                    // A global destination writes nothing and sets AttemptedStoreToGlobal as the
                    // result code.
                    resCode = ExecutionResultCode.AttemptedStoreToGlobal;
                    return true;
                case LocationCode.Stack:
                    // Copies exactly the bytes of T to stack plus offset. A float writes four
                    // bytes, and a 128-bit value writes its whole block.
                    UnsafeUtility.CopyStructureToPtr(ref value, stack + address.Value);
                    resCode = ExecutionResultCode.Success;
                    return true;
                case LocationCode.Private:
                    // Private destinations go through PrivateState's byte-offset setter, the
                    // counterpart of GetAtByteOffset used by LoadFrom.
                    privateState.SetAtByteOffset(address.Value, ref value);
                    resCode = ExecutionResultCode.Success;
                    return true;
                default:
                    // The default branch also clears the caller's local, because value is passed
                    // by ref.
                    value = default;
                    resCode = ExecutionResultCode.UnknownLocationCode;
                    return false;
            }
        }

        #endregion

        #region EvalFunctions

        /// <summary>
        /// Records the current global time as the script's local-time origin, so later
        /// LoadLocalTime instructions measure elapsed time from this point. The time comes through
        /// LoadFrom at GlobalsHandler.TimeAddress, so it is subject to the same global bounds check
        /// and fails the same way.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalResetLocalTime(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState,
            NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            // Reading the record is what moves the head past this instruction; it happens before
            // the time load so the head is advanced even if that load fails.
            var instruction = ReadAndAdvance<ResetLocalTime>(ref instructionReadHead);
            if (!LoadFrom(Spaghet.Compiler.GlobalsHandler.TimeAddress, stack, ref privateState, globals, out float timeNow,
                    out resCode))
                return false;

            // Reached only after a successful time load, so a failed read leaves the previous
            // origin in private state untouched.
            privateState.LocalTimeStartTime = timeNow;
            resCode = ExecutionResultCode.Success;
            return true;
        }

        /// <summary>
        /// Stores the time elapsed since the origin that EvalResetLocalTime last wrote into private
        /// state. If no reset has run, the difference is taken from whatever value PrivateState
        /// already holds there.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLoadLocalTime(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<LoadLocalTime>(ref instructionReadHead);
            float localTimeStartTime = privateState.LocalTimeStartTime;
            if (!LoadFrom(Spaghet.Compiler.GlobalsHandler.TimeAddress, stack, ref privateState, globals, out float timeNow,
                    out resCode))
                return false;

            // With an origin of 12.5 and a global time of 14.0, the destination receives 1.5. The
            // result goes through StoreTo like any other computed value.
            float localTimeNow = timeNow - localTimeStartTime;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref localTimeNow, out resCode);
        }

        /// <summary>
        /// Runs only when resuming a yielded script, with the head restored to the YieldTo record
        /// that stopped the previous run. It reads that record's ArgCount and the JumpTarget
        /// records that follow it, then moves the head and index to the chosen target. resumeCode
        /// is one-based: with ArgCount 3 and resumeCode 2, the loop reads two targets and keeps the
        /// second.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalResumeTo(
            byte* instructionsBasePtr,
            ref byte* instructionReadHead,
            ref ushort instructionIndex,
            out ExecutionResultCode resCode,
            int resumeCode)
        {
            var instruction = ReadAndAdvance<YieldTo>(ref instructionReadHead);

            // ArgCount is the number of JumpTarget records stored back to back right after this
            // YieldTo record.
            var maxCode = instruction.ArgCount;

            // Zero, which is DispatchEval's default resumeCode, and any value above ArgCount fail
            // with YieldToOutOfBoundsArg before any jump target is read.
            if (resumeCode < 1 || resumeCode > maxCode)
            {
                resCode = ExecutionResultCode.YieldToOutOfBoundsArg;
                return false;
            }

            // Initialised so the variable is definitely assigned, although the range check
            // guarantees at least one pass through the loop.
            var jumpTarget = new JumpTarget();
            // Targets sit one after another, so reaching target n means reading past the n - 1
            // targets in front of it; each read overwrites the previous one.
            for (int i = 0; i < resumeCode; ++i)
            {
                jumpTarget = ReadAndAdvance<JumpTarget>(ref instructionReadHead);
            }

            // ByteOffset is relative to the start of the instruction stream, not to the current
            // head, so the same base pointer DispatchEval uses must be passed here.
            instructionReadHead = instructionsBasePtr + jumpTarget.ByteOffset;
            // The index is taken from the target as well, because DispatchEval only counts forward
            // and cannot work out the index after a jump.
            instructionIndex = jumpTarget.InstructionIndex;

            resCode = ExecutionResultCode.Success;
            return true;
        }

        /// <summary>
        /// Copies the 32-bit constant embedded in the instruction record to its destination.
        /// DispatchEval chooses this handler or EvalLiteral128 from the bytecode's size bit.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLiteral32(ref byte* instructionReadHead, byte* stack, ref PrivateState privateState,
            NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<Literal32>(ref instructionReadHead);
            // Copied into a local because StoreTo takes its value by ref and the instruction's
            // field is not passed directly.
            var value = instruction.Value;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// The 128-bit counterpart of EvalLiteral32: the whole constant stored in the record is
        /// written to the destination in one StoreTo.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLiteral128(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<Literal128>(ref instructionReadHead);
            var value = instruction.Value;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Loads three V32 values, possibly from three different regions, combines them with
        /// V128.From into one 128-bit value, and stores that at the destination. All three loads
        /// must succeed before anything is written, so a failure leaves the destination unchanged.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalPack3V32IntoV128(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState,
            NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<Pack3V32IntoV128>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out V32 v32_0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out V32 v32_1, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out V32 v32_2, out resCode))
                return false;

            // The argument order fixes where each loaded value goes in the result: the value from
            // Address0 is passed first and the one from Address2 last.
            var v128 = V128.From(ref v32_0, ref v32_1, ref v32_2);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref v128, out resCode);
        }

        /// <summary>
        /// Builds a 128-bit value from a single V32 source using the one-argument V128.From
        /// overload and stores it at the destination; a failed load writes nothing.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalPackV32IntoV128(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<PackV32IntoV128>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out V32 v32_0, out resCode))
                return false;

            var v128 = V128.From(ref v32_0);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref v128, out resCode);
        }

        /// <summary>
        /// Converts an int operand to float and stores it. Magnitudes above 16777216 can lose
        /// precision, so 16777217 becomes 16777216.0f, because float keeps 24 significant bits.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalConvertIntToFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState,
            NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ConvertIntToFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int value, out resCode))
                return false;
            // Implicit int-to-float conversion; it is exact for every int whose magnitude is at
            // most 16777216.
            float floatValue = value;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref floatValue, out resCode);
        }

        /// <summary>
        /// Converts each int3 component to float separately, with the same precision limit per
        /// component: (1, -2, 3) becomes (1.0, -2.0, 3.0).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalConvertInt3ToFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState,
            NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ConvertInt3ToFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int3 value, out resCode))
                return false;
            float3 floatValue = value;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref floatValue, out resCode);
        }

        /// <summary>
        /// Sums a variable number of int operands. The AddNInts record is followed in the stream by
        /// ArgCount Address records, and each is read in turn, so the head ends just past the last
        /// operand address. With ArgCount 0 no address is read and 0 is stored.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAddInts(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AddNInts>(ref instructionReadHead);
            int value = 0;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                // The operand list has no length of its own apart from ArgCount, so each address
                // must be read exactly once, in order, for the head to land on the next
                // instruction.
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int operand, out resCode))
                    return false;
                // Addition is unchecked in the default context, so int.MaxValue plus 1 wraps to
                // int.MinValue instead of throwing.
                value += operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Float running sum starting at 0.0f: operands 1.5, 2.25 and -0.75 give 3.0, and an empty
        /// operand list gives 0.0f. Operands are added in stream order, which can matter for float
        /// rounding.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAddFloats(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AddNFloats>(ref instructionReadHead);
            float value = 0.0f;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float operand, out resCode))
                    return false;
                value += operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise int3 sum. default int3 is (0, 0, 0), the additive identity, so (1, 2, 3)
        /// and (4, 5, 6) give (5, 7, 9). Each component wraps on overflow like the scalar version.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAddInt3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AddNInt3s>(ref instructionReadHead);
            int3 value = default;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int3 operand, out resCode))
                    return false;
                value += operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise float3 sum starting from the zero vector, accumulated in operand order; an
        /// empty list stores (0, 0, 0).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAddFloat3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AddNFloat3s>(ref instructionReadHead);
            float3 value = default;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float3 operand, out resCode))
                    return false;
                value += operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Left fold of subtraction: the first operand is the starting value and each later operand
        /// is subtracted from the running value, so 10, 3 and 2 give 10 - 3 - 2 = 5. A single
        /// operand is stored unchanged, and an empty list stores 0.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSubtractInts(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SubtractNInts>(ref instructionReadHead);
            int value = 0;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int operand, out resCode))
                    return false;
                // The i == 0 branch replaces the initial 0 instead of subtracting from it. Without
                // it, operands 10, 3 and 2 would give 0 - 10 - 3 - 2 = -15.
                value = i == 0 ? operand : value - operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// The same left fold over floats: 5.5 and 0.5 give 5.0, and 1.0, 0.25 and 0.25 give 0.5.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSubtractFloats(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SubtractNFloats>(ref instructionReadHead);
            float value = 0.0f;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float operand, out resCode))
                    return false;
                value = i == 0 ? operand : value - operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise left fold over int3 operands: (10, 10, 10) followed by (1, 2, 3) gives (9,
        /// 8, 7).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSubtractInt3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SubtractNInt3s>(ref instructionReadHead);
            int3 value = default;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int3 operand, out resCode))
                    return false;
                value = i == 0 ? operand : value - operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise left fold over float3 operands, starting from the first operand; an empty
        /// list stores the zero vector.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSubtractFloat3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SubtractNFloat3s>(ref instructionReadHead);
            float3 value = default;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float3 operand, out resCode))
                    return false;
                value = i == 0 ? operand : value - operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Product of all int operands starting from 1, the multiplicative identity, so 2, 3 and 4
        /// give 24 and an empty list gives 1. Any zero operand makes the result 0, and overflow
        /// wraps unchecked.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMultiplyInts(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MultiplyNInts>(ref instructionReadHead);
            int value = 1;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int operand, out resCode))
                    return false;
                value *= operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Float product starting from 1.0f: 0.5, 4 and 3 give 6.0. An empty list stores 1.0f.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMultiplyFloats(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MultiplyNFloats>(ref instructionReadHead);
            float value = 1.0f;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float operand, out resCode))
                    return false;
                value *= operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise int3 product. The scalar 1 broadcasts to (1, 1, 1), so (2, 3, 4) times (5,
        /// 5, 5) gives (10, 15, 20).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMultiplyInt3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MultiplyNInt3s>(ref instructionReadHead);
            int3 value = 1;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out int3 operand, out resCode))
                    return false;
                value *= operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise float3 product starting from (1, 1, 1), because the scalar 1.0f is
        /// broadcast by the implicit conversion.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMultiplyFloat3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MultiplyNFloat3s>(ref instructionReadHead);
            float3 value = 1.0f;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float3 operand, out resCode))
                    return false;
                value *= operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Left fold of division: the first operand is the dividend and each later operand divides
        /// the running value, so 12, 3 and 2 give 2. Division by zero follows IEEE float rules, so
        /// 1 divided by 0 stores positive infinity and 0 divided by 0 stores NaN. An empty list
        /// stores 0.0f.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalDivideFloats(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<DivideNFloats>(ref instructionReadHead);
            float value = 0.0f;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float operand, out resCode))
                    return false;
                value = i == 0 ? operand : value / operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Componentwise float3 division fold: (12, 8, 6) followed by (3, 2, 2) gives (4, 4, 3). A
        /// zero component divides under the same float rules, separately per component.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalDivideFloat3s(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<DivideNFloat3s>(ref instructionReadHead);
            float3 value = default;
            for (int i = 0; i < instruction.ArgCount; ++i)
            {
                var address = ReadAndAdvance<Address>(ref instructionReadHead);
                if (!LoadFrom(address, stack, ref privateState, globals, out float3 operand, out resCode))
                    return false;
                value = i == 0 ? operand : value / operand;
            }

            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref value, out resCode);
        }

        /// <summary>
        /// Stores the absolute value of an int. math.abs on int.MinValue gives int.MinValue,
        /// because the positive value does not fit and the negation wraps.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAbsInt(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AbsInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int value, out resCode))
                return false;
            int abs = math.abs(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref abs, out resCode);
        }

        /// <summary>
        /// Stores the absolute value of a float operand: -2.5 becomes 2.5, and -0.0 becomes 0.0.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAbsFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AbsInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float value, out resCode))
                return false;
            float abs = math.abs(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref abs, out resCode);
        }

        /// <summary>
        /// Per-component absolute value of an int3: (-1, 2, -3) gives (1, 2, 3).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAbsInt3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AbsInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int3 value, out resCode))
                return false;
            int3 abs = math.abs(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref abs, out resCode);
        }

        /// <summary>
        /// Per-component absolute value of a float3: (-0.5, 0, 4) gives (0.5, 0, 4).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalAbsFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<AbsInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            float3 abs = math.abs(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref abs, out resCode);
        }

        /// <summary>
        /// Writes the smaller of two ints to Destination0 and the larger to Destination1: 7 and -2
        /// give min -2 and max 7. The non-short-circuit &amp; runs both stores even if the first
        /// fails. The result is true only when both succeed, and the code left in resCode is the
        /// second store's.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMinMaxInt(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MinMaxInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int arg0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out int arg1, out resCode))
                return false;

            int min = math.min(arg0, arg1);
            int max = math.max(arg0, arg1);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref min, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref max, out resCode);
        }

        /// <summary>
        /// Per-component min and max, so (1, 5, 3) and (4, 2, 3) give min (1, 2, 3) and max (4, 5,
        /// 3). Neither output has to equal either input vector.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMinMaxInt3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MinMaxInt3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int3 arg0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out int3 arg1, out resCode))
                return false;

            int3 min = math.min(arg0, arg1);
            int3 max = math.max(arg0, arg1);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref min, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref max, out resCode);
        }

        /// <summary>
        /// Float min and max written to two destinations. Both loads must succeed before either
        /// store runs.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMinMaxFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MinMaxFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float arg0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float arg1, out resCode))
                return false;

            float min = math.min(arg0, arg1);
            float max = math.max(arg0, arg1);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref min, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref max, out resCode);
        }

        /// <summary>
        /// Per-component float3 min and max: (0.5, -1, 2) and (0, 1, 2) give min (0, -1, 2) and max
        /// (0.5, 1, 2).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalMinMaxFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<MinMaxFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 arg0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float3 arg1, out resCode))
                return false;

            float3 min = math.min(arg0, arg1);
            float3 max = math.max(arg0, arg1);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref min, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref max, out resCode);
        }

        /// <summary>
        /// Takes one angle in radians, as math.sin and math.cos expect, and writes the sine to
        /// Destination0 and the cosine to Destination1. Angle 0 gives 0 and 1.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSinCosFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SinCosFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float angle, out resCode))
                return false;
            float sin = math.sin(angle);
            float cos = math.cos(angle);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref sin, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref cos, out resCode);
        }

        /// <summary>
        /// Per-component sine and cosine of three radian angles, written to two float3 destinations
        /// through the same paired stores as the scalar version.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSinCosFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SinCosFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 angles, out resCode))
                return false;
            float3 sin = math.sin(angles);
            float3 cos = math.cos(angles);
            return StoreTo(instruction.Destination0, stack, ref privateState, globals, ref sin, out resCode) &
                   StoreTo(instruction.Destination1, stack, ref privateState, globals, ref cos, out resCode);
        }

        /// <summary>
        /// Rounds up and stores the result as an int, not a float: 2.1 gives 3 and -2.9 gives -2.
        /// For values outside the int range, the result of the unchecked cast is unspecified.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalCeilFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<CeilFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float value, out resCode))
                return false;
            // The ceiling is taken in float before the cast; a cast alone would truncate 2.1 to 2.
            int ceil = (int)math.ceil(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref ceil, out resCode);
        }

        /// <summary>
        /// Per-component ceiling stored as int3: (0.2, -0.2, 3.0) gives (1, 0, 3).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalCeilFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<CeilFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            int3 ceil = (int3)math.ceil(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref ceil, out resCode);
        }

        /// <summary>
        /// Rounds down and stores an int: 2.9 gives 2 and -2.1 gives -3. A bare cast would truncate
        /// -2.1 toward zero to -2, which is why the floor is taken first.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalFloorFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<FloorFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float value, out resCode))
                return false;
            int floor = (int)math.floor(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref floor, out resCode);
        }

        /// <summary>
        /// Per-component floor stored as int3: (1.5, -1.5, 0) gives (1, -2, 0).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalFloorFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<FloorFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            int3 floor = (int3)math.floor(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref floor, out resCode);
        }

        /// <summary>
        /// Rounds to the nearest whole number but keeps the result a float, unlike the ceil and
        /// floor instructions, which store ints: 2.4 gives 2.0 and -2.6 gives -3.0.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRoundFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RoundFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float value, out resCode))
                return false;
            float round = math.round(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref round, out resCode);
        }

        /// <summary>
        /// Per-component rounding of a float3; the result stays float3.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRoundFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RoundFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            float3 round = math.round(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref round, out resCode);
        }

        /// <summary>
        /// Operands are loaded as min, max and then value, so Address2 holds the number being
        /// limited. With min 0 and max 1, a value of 1.7 gives 1.0 and -3 gives 0.0. When min is
        /// above max, math.clamp returns min: min 5, max 1 and value 3 give 5.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalClampFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ClampFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float min, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float max, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float value, out resCode))
                return false;
            // math.clamp takes the value first and then the bounds, so the loaded order is
            // rearranged in this call.
            float clamp = math.clamp(value, min, max);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref clamp, out resCode);
        }

        /// <summary>
        /// Per-component clamp with per-component bounds: value (2, -1, 0.5) with min (0, 0, 0) and
        /// max (1, 1, 1) gives (1, 0, 0.5).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalClampFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ClampFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 min, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float3 max, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            float3 clamp = math.clamp(value, min, max);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref clamp, out resCode);
        }

        /// <summary>
        /// Maps value linearly from the range min0 to max0 onto the range min1 to max1. With 0 and
        /// 10 mapped onto 100 and 200, a value of 5 gives 150. Values outside the source range are
        /// extrapolated, not clamped, so a value of 20 gives 300. When min0 equals max0, the
        /// division inside the mapping is by zero.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRemapFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RemapFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float min0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float max0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float min1, out resCode))
                return false;
            if (!LoadFrom(instruction.Address3, stack, ref privateState, globals, out float max1, out resCode))
                return false;
            if (!LoadFrom(instruction.Address4, stack, ref privateState, globals, out float value, out resCode))
                return false;
            // math.remap takes the source range, then the target range, then the value, matching
            // the order of the five loads above.
            float remap = math.remap(min0, max0, min1, max1, value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref remap, out resCode);
        }

        /// <summary>
        /// Componentwise remap, where each axis uses its own source and target range taken from the
        /// matching components.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRemapFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RemapFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 min0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float3 max0, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float3 min1, out resCode))
                return false;
            if (!LoadFrom(instruction.Address3, stack, ref privateState, globals, out float3 max1, out resCode))
                return false;
            if (!LoadFrom(instruction.Address4, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            float3 remap = math.remap(min0, max0, min1, max1, value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref remap, out resCode);
        }

        /// <summary>
        /// Stores max when value is zero or positive and min when it is negative, so a value of 0
        /// gives max and -0.01 gives min. Min and max are not compared with each other; they are
        /// only the two candidate results.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalThresholdFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ThresholdFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float min, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float max, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float value, out resCode))
                return false;
            // math.select returns its second argument when the condition is true and its first
            // otherwise.
            float threshold = math.select(min, max, value >= 0.0f);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref threshold, out resCode);
        }

        /// <summary>
        /// Per-component selection: a value of (1, -1, 0) picks (max.x, min.y, max.z).
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalThresholdFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<ThresholdFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 min, out resCode))
                return false;
            if (!LoadFrom(instruction.Address1, stack, ref privateState, globals, out float3 max, out resCode))
                return false;
            if (!LoadFrom(instruction.Address2, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            // The bool3 comparison makes select choose each component separately.
            float3 threshold = math.select(min, max, value >= 0.0f);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref threshold, out resCode);
        }

        /// <summary>
        /// Euclidean length of an int3, stored as a float: (3, 4, 0) gives 5.0.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLengthInt3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<LengthInt3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out int3 value, out resCode))
                return false;
            // The int3 is widened to float3 first, because length is computed on float vectors.
            float length = math.length((float3)value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref length, out resCode);
        }

        /// <summary>
        /// Euclidean length of a float3: (1, 2, 2) gives 3.0.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLengthFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<LengthFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 value, out resCode))
                return false;
            float length = math.length(value);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref length, out resCode);
        }

        // --- Animation Clips ---
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalDriveAnimationClip<TResources>(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, ref TResources resources,
            NativeArray<ScriptTransform> outputTransforms, out ExecutionResultCode resCode) where TResources : struct, IScriptResources
        {
            // Samples every sequence set of one animation clip at the clip-local time loaded from
            // Address0, and writes the results into the output transforms those sets target.
            // Reading the instruction record is the only head movement here; the clip data itself
            // comes from resources, selected by AnimatorClipIndex.
            var instruction = ReadAndAdvance<DriveAnimationClip>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float localTime, out resCode))
                return false;

            // An out-of-range clip index returns false before any transform is touched.
            if (instruction.AnimatorClipIndex < 0 || instruction.AnimatorClipIndex >= resources.AnimationClips.Length) return false;

            ref var clip = ref resources.AnimationClips[instruction.AnimatorClipIndex];
            int clipCount = clip.SequenceSets.Length;

            for (int sequenceSetIdx = 0; sequenceSetIdx < clipCount; ++sequenceSetIdx)
            {
                ref var sequenceSet = ref clip.SequenceSets[sequenceSetIdx];
                // Time is normalised per set and clamped, with no wrap modes. A set lasting 2
                // seconds samples at 0.25 at local time 0.5, and at 1.0, its last sample, at local
                // time 3.
                float posInSeq = math.clamp(localTime / sequenceSet.Duration, 0.0f, 1.0f);

                // A bad target ends the whole instruction, but sets handled earlier in the loop
                // have already written their transforms.
                if (sequenceSet.Target < 0 || sequenceSet.Target >= outputTransforms.Length) return false;

                // Each kind writes one field and its Set flag. When several sets target the same
                // transform with the same kind, the last one in the array wins; kinds other than
                // these three are skipped.
                switch (sequenceSet.Kind)
                {
                    case TsAnimationKind.Position:
                    {
                        // transform is a ref local, so the writes below reach the element it
                        // refers to and not a copy.
                        ref var transform = ref outputTransforms.ElementRef(sequenceSet.Target);
                        // The set's float3 samples and the clamped position go to the float3
                        // Sample overload; the rotation and scale cases below follow the same path
                        // into their own fields.
                        transform.Position = Sample(ref sequenceSet.Samples3, posInSeq);
                        transform.PositionSet = true;
                        break;
                    }
                    case TsAnimationKind.RotationEuler:
                    {
                        ref var transform = ref outputTransforms.ElementRef(sequenceSet.Target);
                        transform.EulerRotation = Sample(ref sequenceSet.Samples3, posInSeq);
                        transform.EulerRotationSet = true;
                        break;
                    }
                    case TsAnimationKind.Scale:
                    {
                        ref var transform = ref outputTransforms.ElementRef(sequenceSet.Target);
                        transform.Scale = Sample(ref sequenceSet.Samples3, posInSeq);
                        transform.ScaleSet = true;
                        break;
                    }
                }
            }

            // Returning true here keeps the Success code set by the earlier time load.
            return true;
        }

        /// <summary>
        /// Samples a single-channel inline curve at the local time from Address0 and stores the
        /// float result at the destination. The normalised position is brought into the range 0 to
        /// 1 by the curve's wrap modes before sampling. Only curves whose Target is -1 are accepted
        /// here.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSampleCurve<TResources>(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, ref TResources resources,
            out ExecutionResultCode resCode) where TResources : struct, IScriptResources
        {
            var instruction = ReadAndAdvance<SampleCurve>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float localTime, out resCode))
                return false;

            // The curve index is checked against InlineCurves before the ref into that array is
            // taken.
            if (instruction.CurveIndex < 0 || instruction.CurveIndex >= resources.InlineCurves.Length) return false;

            ref var curve = ref resources.InlineCurves[instruction.CurveIndex];
            if (curve.Target != -1) return false;

            // Unlike in EvalDriveAnimationClip, no clamp is applied here; positions outside the
            // range go through the wrap-mode switches below. A time of 5 on a curve lasting 2
            // gives 2.5.
            float posInSeq = localTime / curve.Duration;

            // if we are "out of range", do one of three things:
            //   1. clamp -- bring back into range (just ignore wrap mode)
            //   2. repeat -- bring back into range "within" the domain of the curve's samples  
            //   3. ping-pong -- operates just like "Repeat" but always reverses
            if (posInSeq > 1.0f)
            {
                switch (curve.PostWrapModes.ChannelX)
                {
                    case TsWrapMode.Clamp:
                        // Clamp pins any later time to the last sample.
                        posInSeq = 1.0f;
                        break;
                    case TsWrapMode.Loop:
                        // Loop keeps only the fractional part, so 2.5 becomes 0.5. An exact
                        // multiple such as 2.0 becomes 0.0, which is the first sample, not the
                        // last.
                        posInSeq = math.frac(posInSeq);
                        break;
                    case TsWrapMode.PingPong:
                        // Ping-pong plays forward on even whole passes and backward on odd ones.
                        // At 2.25 the whole part is 2, so it samples at 0.25; at 1.25 the whole
                        // part is 1, so it samples at 1 - 0.25 = 0.75.
                        var evenOrOdd = (int)math.floor(posInSeq) % 2;
                        var loc = math.frac(posInSeq);
                        posInSeq = evenOrOdd == 0 ? loc : 1.0f - loc;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (posInSeq < 0.0f)
            {
                // Negative positions use the pre-wrap mode. The two branches exclude each other,
                // so a position from 0 to 1 inclusive is sampled as it is.
                switch (curve.PreWrapModes.ChannelX)
                {
                    case TsWrapMode.Clamp:
                        posInSeq = 0.0f;
                        break;
                    case TsWrapMode.Loop:
                        // math.modf returns the signed fractional part, so -0.25 gives 1 + (-0.25)
                        // = 0.75 and -1.6 gives about 1 - 0.6 = 0.4. An exact negative whole
                        // number such as -1.0 gives 1.0, the last sample.
                        posInSeq = 1.0f + math.modf(posInSeq, out var _);
                        break;
                    case TsWrapMode.PingPong:
                        // Parity comes from the magnitude, while math.frac of the negative value
                        // is x - floor(x), which already lies from 0 up to 1. At -0.25 the parity
                        // is 0 and frac is 0.75, giving 1 - 0.75 = 0.25; at -1.25 the parity is 1
                        // and frac is 0.75, which is kept as 0.75.
                        var fracAbs = math.abs(posInSeq);
                        var evenOrOdd = (int)math.floor(fracAbs) % 2;
                        var loc = math.frac(posInSeq);
                        posInSeq = evenOrOdd == 0 ? 1.0f - loc : loc;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // By this point posInSeq lies from 0 to 1, which Sample relies on to keep its indices
            // inside the sample array.
            float result = Sample(ref curve.Samples, posInSeq);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref result, out resCode);
        }

        /// <summary>
        /// Linear interpolation over evenly spaced samples, with position 0 at the first sample and
        /// 1 at the last. With 5 samples there are 4 gaps: a position of 0.6 gives samplePos 2.4,
        /// so samples 2 and 3 are blended with weight 0.4 toward sample 3.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static float3 Sample(ref Array<float3> samples, float posInSeq)
        {
            int sampleCount = samples.Length - 1;
            float samplePos = posInSeq * sampleCount;
            // The cast truncates toward zero, which equals the floor here because both callers
            // pass positions that are not negative.
            int sampleIndex = (int)samplePos;
            // At position 1.0, samplePos equals the last index, so the next index is clamped to
            // that same index and the weight is 0, keeping the read inside the array. With a
            // single sample, both indices are 0.
            int sampleIndexNext = math.min(sampleIndex + 1, sampleCount);
            float lerp = math.frac(samplePos);
            return math.lerp(samples[sampleIndex], samples[sampleIndexNext], lerp);
        }

        /// <summary>
        /// Scalar twin of the float3 overload, used by EvalSampleCurve. For samples 0, 10 and 20 at
        /// position 0.75, samplePos is 1.5 and the result is 15.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static float Sample(ref Array<float> samples, float posInSeq)
        {
            int sampleCount = samples.Length - 1;
            float samplePos = posInSeq * sampleCount;
            int sampleIndex = (int)samplePos;
            int sampleIndexNext = math.min(sampleIndex + 1, sampleCount);
            float lerp = math.frac(samplePos);
            return math.lerp(samples[sampleIndex], samples[sampleIndexNext], lerp);
        }

        /// <summary>
        /// Chooses a mesh for one dynamic sub-asset from a mesh set. The float at Address0 is
        /// floored and clamped into MeshRendererIndices, and the entry found there is written to
        /// the transform at the set's DynamicSubAssetIndex. An entry of -1 leaves the transform
        /// untouched but still counts as success.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSetMesh<TResources>(ref byte* instructionReadHead, byte* stack, ref PrivateState privateState,
            NativeArray<byte> globals, ref TResources resources, NativeArray<ScriptTransform> outputTransforms, out ExecutionResultCode resCode)
            where TResources : struct, IScriptResources
        {
            var instruction = ReadAndAdvance<SetMesh>(ref instructionReadHead);
            // The selector is loaded as a float rather than an int; the floor below turns it into
            // an index.
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float index, out resCode))
                return false;

            // The mesh set index comes from the instruction and is checked against MeshSets before
            // the ref is taken.
            if (instruction.MeshSetIndex < 0 || instruction.MeshSetIndex >= resources.MeshSets.Length) return false;

            ref var results = ref resources.MeshSets[instruction.MeshSetIndex];

            // The target transform is named by the mesh set itself, not by the instruction.
            int targetTransformIdx = results.DynamicSubAssetIndex;
            if (targetTransformIdx < 0 || targetTransformIdx >= outputTransforms.Length) return false;

            // With four entries, a selector of 2.7 picks entry 2, -3 picks entry 0, and 10 picks
            // entry 3, so out-of-range selectors snap to the nearest end.
            int indexFloored = (int)math.floor(index);
            int indexClamped = math.clamp(indexFloored, 0, results.MeshRendererIndices.Length - 1);
            int val = results.MeshRendererIndices[indexClamped];

            if (val == -1)
            {
                // Hide out mesh, but isn't erroring
                return true;
            }
            else if (val < 0)
            {
                // Negative entries other than -1 end execution.
                return false;
            }

            ref var transform = ref outputTransforms.ElementRef(targetTransformIdx);
            transform.MeshIndex = val;
            // MeshSet marks that MeshIndex was written by this instruction, just as the other Set
            // flags do for their fields.
            transform.MeshSet = true;
            return true;
        }

        /// <summary>
        /// Writes a local Euler rotation loaded from Address0 into the output transform at
        /// TargetTransformIndex and raises LocalEulerRotationSet. This field is separate from
        /// EulerRotation, which EvalDriveAnimationClip writes.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSetRotation(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, NativeArray<ScriptTransform> outputTransforms,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SetRotation>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 localEulerRot, out resCode))
                return false;

            int targetTransformIdx = instruction.TargetTransformIndex;
            // The index comes straight from the instruction and is checked against the output
            // array length before the ref is taken.
            if (targetTransformIdx < 0 || targetTransformIdx >= outputTransforms.Length) return false;

            ref var transform = ref outputTransforms.ElementRef(targetTransformIdx);
            transform.LocalEulerRotation = localEulerRot;
            transform.LocalEulerRotationSet = true;
            return true;
        }

        /// <summary>
        /// Writes a local position loaded from Address0 into the output transform at
        /// TargetTransformIndex and raises LocalPositionSet. This field is separate from Position,
        /// which animation clips fill.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSetPosition(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, NativeArray<ScriptTransform> outputTransforms,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SetRotation>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float3 localPos, out resCode))
                return false;

            int targetTransformIdx = instruction.TargetTransformIndex;
            // Same bounds rule as EvalSetRotation: an index outside outputTransforms ends
            // execution without writing.
            if (targetTransformIdx < 0 || targetTransformIdx >= outputTransforms.Length) return false;

            ref var transform = ref outputTransforms.ElementRef(targetTransformIdx);
            transform.LocalPosition = localPos;
            transform.LocalPositionSet = true;
            return true;
        }

        /// <summary>
        /// Writes a light intensity loaded from Address0 into the output record at LightIndex and
        /// raises LightIntensitySet. Lights are addressed in the same outputTransforms array as
        /// transforms and share its bounds check.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalSetLightIntensity(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, NativeArray<ScriptTransform> outputTransforms,
            out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<SetLightIntensity>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float lightIntensity, out resCode))
                return false;

            int lightIdx = instruction.LightIndex;
            if (lightIdx < 0 || lightIdx >= outputTransforms.Length) return false;

            ref var transform = ref outputTransforms.ElementRef(lightIdx);
            transform.LightIntensity = lightIntensity;
            transform.LightIntensitySet = true;
            return true;
        }

        // --- Passthrough & Randoms ---
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalPassthroughValue(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            // Copies a value from Address0 to Destination without interpreting it, choosing the
            // V32 or V128 width from the source address's size code. Any type of that width passes
            // through bit for bit, so ints and floats are copied alike.
            var instruction = ReadAndAdvance<PassthroughValue>(ref instructionReadHead);
            switch (instruction.Address0.Size)
            {
                case SizeCode.V32:
                    if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out V32 v32,
                            out resCode)) return false;
                    return StoreTo(instruction.Destination, stack, ref privateState, globals, ref v32, out resCode);
                case SizeCode.V128:
                    if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out V128 v128,
                            out resCode)) return false;
                    return StoreTo(instruction.Destination, stack, ref privateState, globals, ref v128, out resCode);
                // Only the two known widths are handled; any other size code fails with
                // UnknownSizeCode before a load or store.
                default:
                    resCode = ExecutionResultCode.UnknownSizeCode;
                    return false;
            }
        }

        /// <summary>
        /// Produces a float from the instruction's Min and Max and a seed loaded at run time from
        /// Address0. The result also depends on the script's unique id and the asset index,
        /// depending on the instruction's update mode.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRandomFloat(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, int assetIndex, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RandomFloat>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float seed, out resCode))
                return false;

            // The unique id carries both an OwnerId and a ScriptId, and SeedCommon mixes both into
            // the seed.
            var id = privateState.ScriptId;
            // Min and Max are constants stored in the instruction; only the seed is an operand.
            float random = RandCommon(id, instruction.UpdateMode, instruction.Min, instruction.Max, seed, assetIndex);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref random, out resCode);
        }

        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRandomInt(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, int assetIndex, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RandomInt>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float seed, out resCode))
                return false;

            var id = privateState.ScriptId;
            // The int cast truncates toward zero, so a draw of 9.99 becomes 9 and -2.7 becomes -2.
            int random = (int)RandCommon(id, instruction.UpdateMode, instruction.Min, instruction.Max, seed, assetIndex);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref random, out resCode);
        }

        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRandomFloat3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, int assetIndex, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RandomFloat3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float seed, out resCode))
                return false;

            var id = privateState.ScriptId;
            // RandCommon3 offsets the seed differently for each component so the three values
            // differ, all scaled by the same scalar Min and Max.
            float3 random = RandCommon3(id, instruction.UpdateMode, instruction.Min, instruction.Max, seed, assetIndex);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref random, out resCode);
        }

        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalRandomInt3(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, int assetIndex, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<RandomInt3>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float seed, out resCode))
                return false;

            var id = privateState.ScriptId;
            // Each component is truncated toward zero by the int3 cast, as in EvalRandomInt.
            int3 random = (int3)RandCommon3(id, instruction.UpdateMode, instruction.Min, instruction.Max, seed, assetIndex);
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref random, out resCode);
        }

        // --- Random common ---
        private static float2 SeedCommon(Runtime.UniqueScriptId id, RandomUpdateMode updateMode, float seed, int assetIndex)
        {
            // Turns the loaded seed into a two-component seed and mixes in identity according to
            // the update mode. Global uses the seed alone, so every script passing the same seed
            // gets the same seed pair. Local adds the owner and script ids. AssetLocal first XORs
            // both ids with assetIndex, so owner 5 with asset index 3 contributes 6.
            var seed2 = math.float2(seed);
            // An update mode without a case falls through the switch and behaves like Global.
            switch (updateMode)
            {
                case RandomUpdateMode.AssetLocal:
                    seed2 += math.float2(id.OwnerId ^ assetIndex, id.ScriptId ^ assetIndex);
                    break;
                case RandomUpdateMode.Local:
                    seed2 += math.float2(id.OwnerId, id.ScriptId);
                    break;
                case RandomUpdateMode.Global:
                    break;
            }

            return seed2;
        }

        /// <summary>
        /// Maps the random draw linearly into the range. With min 2, max 6 and a draw of 0.25, the
        /// result is 2 + 4 * 0.25 = 3. If min is above max, the mapping runs downward instead of
        /// failing.
        /// </summary>
        private static float RandCommon(Runtime.UniqueScriptId id, RandomUpdateMode updateMode, float min, float max, float seed, int assetIndex)
        {
            float2 seed2 = SeedCommon(id, updateMode, seed, assetIndex);
            float random = StatelessRand(seed2);
            return min + (max - min) * random;
        }

        /// <summary>
        /// Adding 1, 2 and 3 to both seed components gives three different inputs from one seed,
        /// one per component.
        /// </summary>
        private static float3 RandCommon3(Runtime.UniqueScriptId id, RandomUpdateMode updateMode, float min, float max, float seed, int assetIndex)
        {
            float2 seed2 = SeedCommon(id, updateMode, seed, assetIndex);
            float3 random = math.float3
            (
                StatelessRand(seed2 + 1.0f),
                StatelessRand(seed2 + 2.0f),
                StatelessRand(seed2 + 3.0f)
            );
            // The scalar min and max broadcast across the float3, so every component spans the
            // same range.
            return min + (max - min) * random;
        }

        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalLoadTempAssetYRot(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, in ScriptInputState inputState, NativeArray<byte> globals,
            out ExecutionResultCode resCode)
        {
            // Copies the Y component of the asset's world Euler rotation from the input state to
            // the destination. This is the only handler that reads ScriptInputState.
            var instruction = ReadAndAdvance<LoadTempAssetYRot>(ref instructionReadHead);
            float y = inputState.WorldRotationEulerOfAsset.y;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref y, out resCode);
        }

        /// <summary>
        /// C# % keeps the sign of x, so a negative remainder is shifted up by m.
        /// PositiveModulo(-30, 360) gives -30 + 360 = 330, and PositiveModulo(370, 360) gives 10.
        /// When m is zero, the float remainder is NaN.
        /// </summary>
        internal static float PositiveModulo(float x, float m)
        {
            var a = x % m;
            // The test is a < 0, so a zero remainder stays zero, including the -0.0 that -360 %
            // 360 produces.
            return a < 0 ? a + m : a;
        }

        [BurstCompile(CompileSynchronously = true)]
        private static unsafe bool EvalWrapFloatLiteralBounds(ref byte* instructionReadHead, byte* stack,
            ref PrivateState privateState, NativeArray<byte> globals, out ExecutionResultCode resCode)
        {
            var instruction = ReadAndAdvance<WrapFloatLiteralBounds>(ref instructionReadHead);
            if (!LoadFrom(instruction.Address0, stack, ref privateState, globals, out float value, out resCode))
                return false;
            // Shifts the value so Min sits at zero, takes a positive modulo of the width, and
            // shifts back. With Min -180 and Max 180, a value of 190 gives PositiveModulo(370,
            // 360) - 180 = -170, and a value equal to Max maps to Min.
            float wrapped = PositiveModulo(value - instruction.Min, instruction.Max - instruction.Min) + instruction.Min;
            return StoreTo(instruction.Destination, stack, ref privateState, globals, ref wrapped, out resCode);
        }

        /// <summary>
        /// Stops the run with Yielded without reading the instruction, so the head stays on the
        /// YieldTo record. DispatchEval saves that offset, and on the next call EvalResumeTo reads
        /// the record from there and jumps to the target chosen by resumeCode.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        private static bool EvalYieldTo(out ExecutionResultCode resCode)
        {
            resCode = ExecutionResultCode.Yielded;
            return false;
        }

        #endregion

        /// <summary>
        /// Runs the script from where the previous state left it until an instruction stops it,
        /// then returns the new state. The caller passes the returned ExecutionState back on the
        /// next call with the same instructionStart, because saved positions are offsets from it. A
        /// nonzero resumeCode matters only when that state is Yielded.
        /// </summary>
        [BurstCompile(CompileSynchronously = true)]
        public static unsafe ExecutionState DispatchEval<TResources>(
            byte* stack,
            ExecutionState previousExecutionState,
            ref PrivateState privateState,
            ref TResources resources,
            NativeArray<byte> globals,
            int assetIndex,
            in ScriptInputState inputState,
            NativeArray<ScriptTransform> outputTransforms,
            byte* instructionStart,
            int resumeCode = 0) where TResources : struct, IScriptResources
        {
            // UnknownError until something assigns it; whenever the loop runs, the code returned
            // is the one set by the instruction that stopped it.
            var executionResultCode = ExecutionResultCode.UnknownError;
            var instructionReadHead = instructionStart;
            // Counts instructions from the start of the stream. It is incremented before each
            // dispatch and replaced by saved or jump values when resuming.
            ushort instructionIndex = 0;

            bool isContinuing = true;
            // The previous result decides where to start. NotExecuted starts at the first
            // instruction, StillInProgress continues at the saved offset and index, Yielded
            // continues through EvalResumeTo, and every finished or failed code skips the loop
            // entirely.
            switch (previousExecutionState.ExecutionResultCode)
            {
                case ExecutionResultCode.NotExecuted:
                    break;
                case ExecutionResultCode.Yielded:
                    // Saved positions are relative to instructionStart, so the same instruction
                    // stream must be passed in again.
                    instructionReadHead = instructionStart + previousExecutionState.InstructionReadHead;
                    instructionIndex = previousExecutionState.InstructionIndex;
                    // Advance instruction pointer to the new unyielded instruction
                    isContinuing = EvalResumeTo(instructionStart, ref instructionReadHead, ref instructionIndex,
                        out executionResultCode, resumeCode);
                    break;
                // Resumes exactly at the saved head and index, with no jump.
                case ExecutionResultCode.StillInProgress:
                    instructionReadHead = instructionStart + previousExecutionState.InstructionReadHead;
                    instructionIndex = previousExecutionState.InstructionIndex;
                    break;
                case ExecutionResultCode.Success:
                case ExecutionResultCode.UnknownError:
                case ExecutionResultCode.NotImplemented:
                case ExecutionResultCode.UnknownOpCode:
                case ExecutionResultCode.UnknownSizeCode:
                case ExecutionResultCode.UnknownLocationCode:
                case ExecutionResultCode.AttemptedStoreToGlobal:
                case ExecutionResultCode.InvalidInstructionOffset:
                case ExecutionResultCode.TooManyMessagesSentWithinWindow:
                case ExecutionResultCode.YieldToOutOfBoundsArg:
                case ExecutionResultCode.MissingScriptNeverRunAgain:
                    isContinuing = false;
                    break;
                // A code without a case throws, so adding a new ExecutionResultCode requires a
                // matching case here.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Carried over unchanged unless a SetExecutionStateCode instruction runs in this call.
            ushort executionStateCode = previousExecutionState.ExecutionStateCode;

            while (isContinuing)
            {
                // Incremented before dispatch, so after a completed instruction the index already
                // counts it; the decrement after the loop takes back the step for the instruction
                // that stopped.
                ++instructionIndex;
                // Only peeked here; the Eval function reads the full record from this same head.
                var byteCode = PeekByteCode(instructionReadHead);
                ushort opCode = Spaghet.Compiler.Ops.Encoding.OpCode(byteCode);
                // Each case either advances the head itself or delegates to an Eval function whose
                // bool becomes isContinuing, so the first false ends the loop with that function's
                // result code.
                switch (opCode)
                {
                    case OpCodes.NoOp:
                        // NoOp only moves the head past its record.
                        ReadAndAdvance<NoOp>(ref instructionReadHead);
                        break;
                    case OpCodes.SizedLiteral:
                    {
                        // One SizedLiteral opcode covers both widths, and the bytecode's size bit
                        // chooses the handler.
                        var sizeCode = ByteCodeSizeCode(byteCode);
                        switch (sizeCode)
                        {
                            case SizeCode.V32:
                                isContinuing =
                                    EvalLiteral32(ref instructionReadHead, stack, ref privateState, globals,
                                        out executionResultCode);
                                break;
                            case SizeCode.V128:
                                isContinuing =
                                    EvalLiteral128(ref instructionReadHead, stack, ref privateState, globals,
                                        out executionResultCode);
                                break;
                            default:
                                executionResultCode = ExecutionResultCode.UnknownSizeCode;
                                isContinuing = false;
                                break;
                        }

                        break;
                    }
                    // End sets Success without advancing, so the saved offset points at the End
                    // record itself.
                    case OpCodes.End:
                        executionResultCode = ExecutionResultCode.Success;
                        isContinuing = false;
                        break;
                    case OpCodes.Pack3V32IntoV128:
                        isContinuing =
                            EvalPack3V32IntoV128(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.PackV32IntoV128:
                        isContinuing =
                            EvalPackV32IntoV128(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.ConvertIntToFloat:
                        isContinuing =
                            EvalConvertIntToFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.ConvertInt3ToFloat3:
                        isContinuing =
                            EvalConvertInt3ToFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    // CallFunction is recognised but stops with NotImplemented, leaving the head
                    // on its record.
                    case OpCodes.CallFunction:
                        executionResultCode = ExecutionResultCode.NotImplemented;
                        isContinuing = false;
                        break;
                    case OpCodes.AddNInts:
                        isContinuing =
                            EvalAddInts(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.AddNFloats:
                        isContinuing =
                            EvalAddFloats(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.AddNInt3s:
                        isContinuing =
                            EvalAddInt3s(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.AddNFloat3s:
                        isContinuing =
                            EvalAddFloat3s(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SubtractNInts:
                        isContinuing =
                            EvalSubtractInts(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SubtractNFloats:
                        isContinuing =
                            EvalSubtractFloats(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SubtractNInt3s:
                        isContinuing =
                            EvalSubtractInt3s(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SubtractNFloat3s:
                        isContinuing =
                            EvalSubtractFloat3s(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.MultiplyNInts:
                        isContinuing =
                            EvalMultiplyInts(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.MultiplyNFloats:
                        isContinuing =
                            EvalMultiplyFloats(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.MultiplyNInt3s:
                        isContinuing =
                            EvalMultiplyInt3s(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.MultiplyNFloat3s:
                        isContinuing =
                            EvalMultiplyFloat3s(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.DivideNFloats:
                        isContinuing =
                            EvalDivideFloats(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.DivideNFloat3s:
                        isContinuing =
                            EvalDivideFloat3s(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.AbsInt:
                        isContinuing =
                            EvalAbsInt(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.AbsFloat:
                        isContinuing =
                            EvalAbsFloat(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.AbsInt3:
                        isContinuing =
                            EvalAbsInt3(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.AbsFloat3:
                        isContinuing =
                            EvalAbsFloat3(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.MinMaxInt:
                        isContinuing =
                            EvalMinMaxInt(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.MinMaxFloat:
                        isContinuing =
                            EvalMinMaxFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.MinMaxInt3:
                        isContinuing =
                            EvalMinMaxInt3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.MinMaxFloat3:
                        isContinuing =
                            EvalMinMaxFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SinCosFloat:
                        isContinuing =
                            EvalSinCosFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.SinCosFloat3:
                        isContinuing =
                            EvalSinCosFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.CeilFloat:
                        isContinuing =
                            EvalCeilFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.CeilFloat3:
                        isContinuing =
                            EvalCeilFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.FloorFloat:
                        isContinuing =
                            EvalFloorFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.FloorFloat3:
                        isContinuing =
                            EvalFloorFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.RoundFloat:
                        isContinuing =
                            EvalRoundFloat(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.RoundFloat3:
                        isContinuing =
                            EvalRoundFloat3(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.ClampFloat:
                        isContinuing =
                            EvalClampFloat(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.ClampFloat3:
                        isContinuing =
                            EvalClampFloat3(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.RemapFloat:
                        isContinuing =
                            EvalRemapFloat(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.RemapFloat3:
                        isContinuing =
                            EvalRemapFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.ThresholdFloat:
                        isContinuing =
                            EvalThresholdFloat(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.ThresholdFloat3:
                        isContinuing =
                            EvalThresholdFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.LengthInt3:
                        isContinuing =
                            EvalLengthInt3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    case OpCodes.LengthFloat3:
                        isContinuing =
                            EvalLengthFloat3(ref instructionReadHead, stack, ref privateState, globals,
                                out executionResultCode);
                        break;
                    // A false return here is not an error: Yielded is one of the codes
                    // DispatchEval accepts as a resume point on the next call.
                    case OpCodes.YieldTo:
                        isContinuing = EvalYieldTo(out executionResultCode);
                        break;
                    case OpCodes.LoadLocalTime:
                        isContinuing =
                            EvalLoadLocalTime(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.ResetLocalTime:
                        isContinuing =
                            EvalResetLocalTime(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.SetExecutionStateCode:
                    {
                        // This is just a flag in the VM and doesn't change its operation
                        // So just advance instruction and change the execution state code
                        var instruction = ReadAndAdvance<SetExecutionStateCode>(ref instructionReadHead);
                        executionStateCode = instruction.NewExecutionStateCode;
                        break;
                    }
                    // Handlers that touch resources or output transforms take extra arguments.
                    // TResources is passed by ref, so the resource struct is not copied for each
                    // instruction.
                    case OpCodes.DriveAnimationClip:
                        isContinuing =
                            EvalDriveAnimationClip(ref instructionReadHead, stack, ref privateState, globals, ref resources,
                                outputTransforms, out executionResultCode);
                        break;
                    case OpCodes.SetMesh:
                        isContinuing = EvalSetMesh(ref instructionReadHead, stack, ref privateState, globals, ref resources, outputTransforms, out executionResultCode);
                        break;
                    // The Sample opcode maps to EvalSampleCurve, which writes its result to a VM
                    // location rather than to a transform.
                    case OpCodes.Sample:
                        isContinuing = EvalSampleCurve(ref instructionReadHead, stack, ref privateState, globals, ref resources, out executionResultCode);
                        break;
                    case OpCodes.SetRotation:
                        isContinuing = EvalSetRotation(ref instructionReadHead, stack, ref privateState, globals, outputTransforms, out executionResultCode);
                        break;
                    case OpCodes.SetPosition:
                        isContinuing = EvalSetPosition(ref instructionReadHead, stack, ref privateState, globals, outputTransforms, out executionResultCode);
                        break;
                    case OpCodes.SetLightIntensity:
                        isContinuing = EvalSetLightIntensity(ref instructionReadHead, stack, ref privateState, globals, outputTransforms, out executionResultCode);
                        break;
                    case OpCodes.PassthroughValue:
                        isContinuing = EvalPassthroughValue(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;
                    case OpCodes.RandomFloat:
                        // The random handlers also receive assetIndex, which only the AssetLocal
                        // update mode mixes into the seed.
                        isContinuing = EvalRandomFloat(ref instructionReadHead, stack, ref privateState, assetIndex, globals, out executionResultCode);
                        break;
                    case OpCodes.RandomInt:
                        isContinuing = EvalRandomInt(ref instructionReadHead, stack, ref privateState, assetIndex, globals, out executionResultCode);
                        break;
                    case OpCodes.RandomFloat3:
                        isContinuing = EvalRandomFloat3(ref instructionReadHead, stack, ref privateState, assetIndex, globals, out executionResultCode);
                        break;
                    case OpCodes.RandomInt3:
                        isContinuing = EvalRandomInt3(ref instructionReadHead, stack, ref privateState, assetIndex, globals, out executionResultCode);
                        break;
                    case OpCodes.LoadTempAssetYRot:
                        // The only opcode that uses inputState; it is passed with in so the struct
                        // is not copied.
                        isContinuing =
                            EvalLoadTempAssetYRot(ref instructionReadHead, stack, ref privateState, in inputState, globals, out executionResultCode);
                        break;
                    case OpCodes.WrapFloatLiteralBounds:
                        isContinuing =
                            EvalWrapFloatLiteralBounds(ref instructionReadHead, stack, ref privateState, globals, out executionResultCode);
                        break;

                    // An opcode without a case stops with UnknownOpCode, leaving the head on that
                    // instruction.
                    default:
                        executionResultCode = ExecutionResultCode.UnknownOpCode;
                        isContinuing = false;
                        break;
                }
            }

            --instructionIndex; // Since it already incremented but didn't fully execute it, pull it back down by one
            // The head's byte distance from the stream start; it has to fit the ushort stored in
            // the returned state.
            var newInstructionOffset = instructionReadHead - instructionStart;
            // An offset above 65535 cannot be stored in the ushort, so the run is reported as
            // InvalidInstructionOffset and the offset is reset to 0, replacing whatever code the
            // loop produced.
            if (newInstructionOffset > 0xFFFF)
            {
                executionResultCode = ExecutionResultCode.InvalidInstructionOffset;
                newInstructionOffset = 0;
            }

            // The returned state is the input to the next call; InstructionReadHead and
            // InstructionIndex describe the same position and are only meaningful together.
            return new ExecutionState
            {
                ExecutionResultCode = executionResultCode,
                InstructionReadHead = (ushort)newInstructionOffset,
                InstructionIndex = instructionIndex,
                ExecutionStateCode = executionStateCode,
                ExecutionFlags = 1
            };
        }
    }
}

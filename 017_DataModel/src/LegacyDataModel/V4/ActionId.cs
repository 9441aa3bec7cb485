/*
 * Packs an action id into one 4-byte uint whose top bit is a reserved flag. Equality and hashing
 * use all 32 raw bits, so two ids that differ only in the reserved bit are unequal.
 */
using System;
using System.Runtime.InteropServices;

namespace LegacyDataModel.V4
{
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    public readonly struct ActionId : IEquatable<ActionId>
    {
        private const uint RESERVED_BIT = 0x80000000;
        
        private readonly uint _state;

        /// <summary>
        /// True only for a nonzero state with the top bit clear: 0x00000003 is set, while
        /// 0x80000003 and 0 are not.
        /// </summary>
        public bool IsSet => _state != default && !IsReserved;

        private bool IsReserved => (_state & RESERVED_BIT) != default;

        public bool Equals(ActionId other) { return _state == other._state; }

        public override bool Equals(object other) { return other is ActionId a ? Equals(a) : false; }

        public static bool operator ==(ActionId lhs, ActionId rhs) { return lhs.Equals(rhs); }

        public static bool operator !=(ActionId lhs, ActionId rhs) { return !lhs.Equals(rhs); }

        /// <summary>
        /// Casting the raw bits keeps the hash consistent with Equals; a reserved state hashes to a
        /// negative int.
        /// </summary>
        public override int GetHashCode() { return (int)_state; }

        public override string ToString()
        {
            // Prints the value with the reserved bit masked off, so 0x80000003 shows as val = 3,
            // reserved = True.
            return $"ActionId{{ val = {(_state & ~RESERVED_BIT)}, reserved = {IsReserved} }}";
        }
    }
}

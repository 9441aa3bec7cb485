/*
 * Pairs a 64-bit global history id with a 32-bit local one as an immutable value. Both parts must
 * match for equality and both feed the hash, so the pair can serve as a key and as part of layout
 * equality.
 */
using System;
using Bounce.Unmanaged;

namespace LegacyDataModel.V4
{
    public readonly struct HistoryIds : IEquatable<HistoryIds>
    {
        public readonly ulong GlobalHistoryId;
        public readonly uint LocalHistoryId;

        public HistoryIds(ulong globalHistoryId, uint localHistoryId)
        {
            GlobalHistoryId = globalHistoryId;
            LocalHistoryId = localHistoryId;
        }

        public override bool Equals(object other)
        {
            // Null and boxed values of any other type compare unequal.
            if (other is HistoryIds)
            {
                HistoryIds val = (HistoryIds)other;
                return Equals(val);
            }

            return false;
        }

        public bool Equals(HistoryIds other)
        {
            return this.GlobalHistoryId == other.GlobalHistoryId && this.LocalHistoryId == other.LocalHistoryId;
        }

        public override int GetHashCode()
        {
            return Bounce.Unmanaged.HashCode.Combine<ulong, uint>(this.GlobalHistoryId, this.LocalHistoryId);
        }

        public static bool operator ==(HistoryIds lhs, HistoryIds rhs) => lhs.Equals(rhs);

        public static bool operator !=(HistoryIds lhs, HistoryIds rhs) => !lhs.Equals(rhs);

        /// <summary>
        /// Formats both parts, for example HistoryIds{ Global=5, Local=2 }.
        /// </summary>
        public override string ToString() => $"HistoryIds{{ Global={this.GlobalHistoryId.ToString()}, Local={this.LocalHistoryId.ToString()} }}";
    }
}

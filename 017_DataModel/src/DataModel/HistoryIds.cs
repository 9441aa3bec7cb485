/*
 * Pairs a global history id with a local one as an immutable value whose equality compares both
 * fields.
 */
using System;
using Unity.Collections.LowLevel.Unsafe;
using Bounce.Unmanaged;

namespace DataModel
{
    public readonly struct HistoryIds : IEquatable<HistoryIds>
    {
        public readonly ulong GlobalHistoryId;
        public readonly uint LocalHistoryId;

        public bool IsCommitted
        {
            // Same value as GlobalHistoryIds.UNSET_GLOBAL_ID, so ids built before a global id is
            // assigned report false.
            get => GlobalHistoryId != ulong.MaxValue;
        }

        public HistoryIds(ulong globalHistoryId, uint localHistoryId)
        {
            GlobalHistoryId = globalHistoryId;
            LocalHistoryId = localHistoryId;
        }

        public override bool Equals(object other)
        {
            if (other is HistoryIds ids)
            {
                return Equals(ids);
            }

            return false;
        }

        public bool Equals(HistoryIds other)
        {
            return GlobalHistoryId == other.GlobalHistoryId && LocalHistoryId == other.LocalHistoryId;
        }

        public override int GetHashCode()
        {
            // Combines both fields, so any two values that are Equal also hash alike.
            return Bounce.Unmanaged.HashCode.Combine(GlobalHistoryId, LocalHistoryId);
        }

        public static bool operator ==(HistoryIds lhs, HistoryIds rhs) => lhs.Equals(rhs);
        public static bool operator !=(HistoryIds lhs, HistoryIds rhs) => !lhs.Equals(rhs);

        public override string ToString()
        {
            return
                "HistoryIds{ " +
                $"Global={GlobalHistoryId}, " +
                $"Local={LocalHistoryId} " +
                $"}}";
        }
    }
}

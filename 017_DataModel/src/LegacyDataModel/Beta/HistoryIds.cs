/*
 * An immutable pair of history counters, a 64-bit global one and a 32-bit local one. Equality,
 * hashing and ToString all use both fields, so two ids match only when both counters agree.
 */
using System;
using Bounce.Unmanaged;
using DataModel;

namespace LegacyDataModel.Beta
{
	public readonly struct HistoryIds : IEquatable<HistoryIds>
	{
		public readonly ulong GlobalHistoryId;
		public readonly uint LocalHistoryId;

		public override bool Equals(object other)
		{
			return other is HistoryIds && Equals((HistoryIds)other);
		}

		public bool Equals(HistoryIds other)
		{
			return GlobalHistoryId == other.GlobalHistoryId &&
			       LocalHistoryId == other.LocalHistoryId;
		}

		public override int GetHashCode()
		{
			// Combines both counters, so equal pairs always hash alike.
			return Bounce.Unmanaged.HashCode.Combine(GlobalHistoryId, LocalHistoryId);
		}

		public static bool operator ==(HistoryIds lhs, HistoryIds rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(HistoryIds lhs, HistoryIds rhs)
		{
			return !lhs.Equals(rhs);
		}

		public override string ToString()
		{
			return $"HistoryIds{{ Global={GlobalHistoryId}, Local={LocalHistoryId} }}";
		}
	}
}

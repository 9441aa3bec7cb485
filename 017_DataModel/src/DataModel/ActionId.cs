/*
 * Wraps a uint id whose top bit marks it as reserved. Create stores the raw value, and Unset
 * returns a copy with that bit set. IsSet, IsSetTo and IsReservedBy read the value and the bit
 * separately. Equality and the hash use all 32 bits, so an id and its reserved form compare
 * unequal.
 */
using System;
using System.Runtime.InteropServices;
using StringBits = Bounce.Unmanaged.NGuid;

namespace DataModel
{
	[StructLayout(LayoutKind.Sequential, Size = sizeof(uint))]
	public readonly struct ActionId : IEquatable<ActionId>
	{
		/// <summary>
		/// Only the high bit is a flag; the low 31 bits carry the id value.
		/// </summary>
		const uint RESERVED_BIT = 0x8000_0000;
		readonly uint _state;

		private ActionId(uint state)
		{
			_state = state;
		}

		/// <summary>
		/// False for the default value 0 and for every reserved state, whatever its low bits hold.
		/// </summary>
		public bool IsSet => _state != 0 && !IsReserved;

		public bool IsSetTo(uint val)
		{
			// Example: state 5 gives IsSetTo(5) true. After Unset the state is 0x8000_0005, so
			// IsSetTo(5) is false and IsReservedBy(5) is true.
			return _state == (val & ~RESERVED_BIT);
		}

		public bool IsReserved => (_state & RESERVED_BIT) != 0;

		public bool IsReservedBy(uint val)
		{
			return (val | RESERVED_BIT) == _state;
		}

		public bool IsDefault => _state == 0;

		public static ActionId Create(uint val)
		{
			return new ActionId(val);
		}

		public ActionId Unset()
		{
			return new ActionId(_state | RESERVED_BIT);
		}

		public bool Equals(ActionId other)
		{
			return _state == other._state;
		}

		public override bool Equals(object other)
		{
			if (!(other is ActionId)) return false;

			return Equals((ActionId)other);
		}

		public static bool operator ==(ActionId lhs, ActionId rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(ActionId lhs, ActionId rhs)
		{
			return !lhs.Equals(rhs);
		}

		public override int GetHashCode()
		{
			return (int)_state;
		}

		public override string ToString()
		{
			return $"ActionId{{ val = {_state & ~RESERVED_BIT}, reserved = {IsReserved} }}";
		}
	}
}

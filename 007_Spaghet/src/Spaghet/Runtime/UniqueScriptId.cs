/*
 * Identifies a script by an owner id and a per-owner script number, packed into 8 bytes with the
 * owner at offset 0 and the number at offset 4. The all-zero pair is reserved as NULL: the
 * constructor throws for it, so that value only arises from default or the NULL field. Equality
 * and ordering both use the two fields, with ordering by owner first, and QualifiedScriptId pairs
 * an id with a zone coordinate.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Bounce.Mathematics;
using Unity.Burst;

namespace Spaghet.Runtime
{
	[StructLayout(LayoutKind.Explicit, Size = 8)]
    [BurstCompile]
	public readonly struct UniqueScriptId : IComparable, IComparable<UniqueScriptId>, IEquatable<UniqueScriptId>
	{

		[FieldOffset(0)]
		public readonly int OwnerId;
		[FieldOffset(4)]
		public readonly uint ScriptId;

		public bool IsNull => OwnerId == 0 && ScriptId == 0;

		/// <summary>
		/// Built with the parameterless constructor, which skips the check that rejects the
		/// all-zero pair.
		/// </summary>
		public static UniqueScriptId NULL = new UniqueScriptId();

		public UniqueScriptId(int ownerId, uint scriptId) {
			if (ownerId == 0 && scriptId == 0)
				throw new Exception("It is not valid to explicitly create the NULL UniqueScriptId");
			
			OwnerId = ownerId;
			ScriptId = scriptId;
		}

		/// <summary>
		/// Perform an ==
		/// </summary>
		/// <param name="other">The object to compare this with.</param>
		/// <returns>True if are used for same script.</returns>
		public bool Equals(UniqueScriptId other)
		{
			return ScriptId == other.ScriptId && OwnerId == other.OwnerId;
		}
		/// <summary>
		/// Get the hash code
		/// </summary>
		public override int GetHashCode()
		{
			// XOR of both fields, so for example owner 2 with script 2 hashes to 0; such
			// collisions are settled by Equals.
			return OwnerId.GetHashCode() ^ ScriptId.GetHashCode();
		}

		public UniqueScriptId Increment(int count)
		{
			// Unchecked uint addition, so a negative count steps back: script 5 with count -1
			// becomes 4. A result of owner 0 and script 0 makes the constructor throw.
			var newScriptId = ScriptId + (uint)count;
			return new UniqueScriptId(OwnerId, newScriptId);
		}

		public int CompareTo(UniqueScriptId other)
		{
			// Owner decides first, so all of one owner's scripts sort together and then by
			// ascending script number.
			if (OwnerId != other.OwnerId)
				return OwnerId < other.OwnerId ? -1 : 1;

			if (ScriptId != other.ScriptId)
				return ScriptId < other.ScriptId ? -1 : 1;

			return 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)] 
		public static bool operator ==(UniqueScriptId left, UniqueScriptId right) {
			return left.Equals(right);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)] 
		public static bool operator !=(UniqueScriptId left, UniqueScriptId right) {
			return !left.Equals(right);
		}

		public int CompareTo(object obj)
		{
			// A null argument sorts before every id.
			if (obj == null) {
				return 1;
			}

			if (!(obj is UniqueScriptId)) {
				throw new ArgumentException("object has to be a UniqueScriptId");
			}

			return CompareTo((UniqueScriptId)obj);
		}
		/// <summary>
		/// Perform an ==
		/// </summary>
		/// <param name="obj">The object to compare this with.</param>
		/// <returns>True if the object is a UniqueScriptId used for the same script.</returns>
		public override bool Equals(object obj)
		{
			return (obj is UniqueScriptId) && Equals((UniqueScriptId)obj);
		}
		/// <summary>
		/// Get the string representation of this.
		/// </summary>
		public override string ToString()
		{
			return "SID[" + OwnerId + "-" + ScriptId + "]";
		}
	}

	public readonly partial struct QualifiedScriptId : IEquatable<QualifiedScriptId>
	{

		public readonly UniqueScriptId ScriptId;
		public readonly short3 ZoneCoord;

		public QualifiedScriptId(UniqueScriptId scriptId, short3 zoneCoord)
		{
			ScriptId = scriptId;
			ZoneCoord = zoneCoord;
		}

		public static bool operator ==(QualifiedScriptId left, QualifiedScriptId right) => left.Equals(right);
		public static bool operator !=(QualifiedScriptId left, QualifiedScriptId right) => !left.Equals(right);

		public override bool Equals(object obj) => (obj is QualifiedScriptId qsid) && Equals(qsid);
	}

}

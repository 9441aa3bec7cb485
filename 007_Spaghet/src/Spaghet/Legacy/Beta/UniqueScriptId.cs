using System;
using System.Runtime.InteropServices;

namespace Spaghet.Legacy.Beta
{
	/// <summary>
	/// The beta script id: OwnerId at offset 0 and ScriptId at offset 4, 8 bytes in all, as the
	/// beta PrivateState lays it out.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 8)]
	public readonly struct UniqueScriptId : IEquatable<UniqueScriptId>
	{
		[FieldOffset(0)]
		public readonly int OwnerId;
		[FieldOffset(4)]
		public readonly uint ScriptId;

		public UniqueScriptId(int ownerId, uint scriptId)
		{
			OwnerId = ownerId;
			ScriptId = scriptId;
		}

		public bool Equals(UniqueScriptId other) => ScriptId == other.ScriptId && OwnerId == other.OwnerId;

		public override int GetHashCode() => OwnerId.GetHashCode() ^ ScriptId.GetHashCode();
	}
}

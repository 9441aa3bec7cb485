using System;
using System.Runtime.InteropServices;

namespace Spaghet.Legacy.V4
{
	/// <summary>
	/// The version 4 script id: OwnerId at offset 0 and ScriptId at offset 4, as the current
	/// Spaghet.Runtime.UniqueScriptId has them.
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

/*
 * Equality needs matching ScriptId and ZoneCoord; the hash XORs both parts' hashes.
 */
namespace Spaghet.Runtime
{
	public readonly partial struct QualifiedScriptId
	{
		public bool Equals(QualifiedScriptId other) => ScriptId.Equals(other.ScriptId) && ZoneCoord.Equals(other.ZoneCoord);

		public override int GetHashCode() => ScriptId.GetHashCode() ^ ZoneCoord.GetHashCode();
	}
}

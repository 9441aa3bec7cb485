// The equality half of BoardClientGuid, as the id wrappers in Guids.cs have it: it compares and
// hashes only its merged NGuid.

public partial class GmSyncUploadManager
{
	public readonly partial struct BoardClientGuid
	{
		public bool Equals(BoardClientGuid other) => Value == other.Value;

		public override int GetHashCode() => Value.GetHashCode();
	}
}

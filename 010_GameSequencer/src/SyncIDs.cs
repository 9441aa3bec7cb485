/// <summary>
/// Holds shared sync-id constants.
/// </summary>
public class SyncIDs
{
	// 64 bit unsigned integer
	public const ulong UnsetID = ulong.MaxValue;
}

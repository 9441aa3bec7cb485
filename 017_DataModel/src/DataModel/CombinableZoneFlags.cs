namespace DataModel
{
	/// <summary>
	/// The kinds of zone work that one commit can schedule together for a zone. Committing added
	/// assets schedules one job per zone, so a commit gathers at most Count handles per zone.
	/// </summary>
	public static class CombinableZoneFlags
	{
		public const int Count = 1;
	}
}

/// <summary>
/// Used for TaleSpire Data that contains a snapshot created when synchronizing the Creature Database, which may have become
/// outdated and must be regenerated from scratch when the bounce creature Db updates.
/// </summary>
public interface IExternallyUpdated
{
    /// <summary>
    /// Called when the Creature Db sync'd (ie when the creature database gets an update)
    /// and the AssetDesignator still has the old guid.
    /// </summary>
    bool DoUpdate();   
}

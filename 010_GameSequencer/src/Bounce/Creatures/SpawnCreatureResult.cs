/*
 * Outcome codes for a creature spawn attempt; Success is zero, the default.
 */
namespace Bounce.Creatures
{
    public enum SpawnCreatureResult
    {
        Success,
        AlreadyExists,
        HitCreatureLimit,
        FailedOnPresent,
        FailedOnNoId
    }
}

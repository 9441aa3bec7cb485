/*
 * Two-valued flag; NoChangesToPersist is zero, so it is the default state.
 */
namespace Bounce.Tinting
{
    public enum PersistenceState
    {
        NoChangesToPersist,
        HasChangesToPersist
    }
}

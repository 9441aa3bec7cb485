/*
 * Holds the local player's rights in a static field. SetRights swaps in the new rights, optionally
 * applies local side effects from the old rights to the new, and optionally calls
 * UpdateIfOurClientIsPrincipleGm while in a board. It always raises OnRightsUpdated last, so
 * listeners see the finished state.
 */
using System;
using Bounce;

public class LocalPlayer
{
    public static event Action OnRightsUpdated;

    public static PlayerGuid Id => BackendManager.TSUserID;

    /// <summary>
    /// Public and writable, so assigning it directly skips the side effects and the event that
    /// SetRights provides.
    /// </summary>
    public static PlayerRights _rights;
    
    public static PlayerRights Rights => _rights;

    public static void SetRights(PlayerRights newRights, bool applyLocalSideEffects, bool updateIfOurClientIsPrinicipleGm = false)
    {
        var fromRights = _rights;
        _rights = newRights;
            
        if (applyLocalSideEffects)
        {
            BoardSessionManager.ApplyRightsLocalSideEffects(newRights, fromRights);
        }
            
        if (updateIfOurClientIsPrinicipleGm && BoardSessionManager.InBoard)
        {
            BoardSessionManager.UpdateIfOurClientIsPrincipleGm();
        }
        
        OnRightsUpdated?.Invoke();
    }

    public static bool HasControlOfCreature(CreatureGuid creatureGuid)
    {
        return CreatureManager.DoesPlayerOwnCreature(Id, creatureGuid);
    }

    public static void ClearEvents()
    {
        OnRightsUpdated = default;
    }
}

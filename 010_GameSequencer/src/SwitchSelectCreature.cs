/*
 * Selects the creature given to Setup and points the camera at it, but only when the local client
 * controls it. The selection changes only if the creature is not already the last one selected,
 * while the camera moves either way.
 */
using UnityEngine;
using Bounce.Unmanaged;

public class SwitchSelectCreature : MonoBehaviour
{
    CreatureGuid _creatureGuid;

    public void Setup(CreatureGuid creatureGuid)
    {
        _creatureGuid = creatureGuid;
    }

    public void SwitchCreature()
    {
        CreatureGuid creatureId = _creatureGuid;
        CreatureGuid LastCreatureId = BoardSessionManager.GetLastSelectedCreatureGuid(LocalClient.Id);

        if (LocalClient.HasControlOfCreature(creatureId))
        {
            if (LastCreatureId != creatureId)
            {
                LocalClient.SelectedCreatureId = creatureId;
            }

            CameraController.LookAtCreature(creatureId);
        }
    }
}

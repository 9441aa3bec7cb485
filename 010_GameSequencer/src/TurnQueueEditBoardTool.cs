/*
 * Turn queue editor: a click whose raycast hits a creature adds it to the edit queue with the left
 * button or removes it with the right. Every frame each creature in the turn queue is hovered so
 * it stays visibly marked.
 */
using System.Collections.Generic;
using Bounce.Unmanaged;
using DataModel;
using UnityEngine;

// Add clicked things to queue and show them until closed.
[CreateAssetMenu(fileName = "TurnQueueEdit", menuName = "BoardTool/Turn Queue Editor", order = 999)]
public class TurnQueueEditBoardTool : BoardTool
{
    [SerializeField]
    private SerializableCollisionQueryFilter _creatureMask;

    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        // Only hits passing _creatureMask count; misses and non-creature hits fall through to the
        // base handler, while creature hits return early even for buttons other than 0 and 1.
        if (click.isClick && CameraController.Raycast.FindFirstPhysicalObject(_creatureMask, out var hit))
        {
            DebugExtension.DebugWireSphere(hit.point, 0.1f, 4f);
            if (hit.POI is CreatureBoardAsset asset)
            {
                var creature = asset.Creature;
                if (click.buttonID == 0)
                {
                    InitiativeManager.AddCreatureToEditQueue(creature.CreatureId);
                }
                else if (click.buttonID == 1)
                {
                    InitiativeManager.RemoveCreatureFromEditQueue(creature.CreatureId);
                }
                return;
            }
        }

        base.OnCameraClick(click);
    }

    public override void CallUpdate()
    {
        var queue = InitiativeManager.TurnQueueList;
        // Creatures in the queue without a presented asset are skipped.
        for (var i = 0; i < queue.Count; ++i)
        {
            if (CreaturePresenter.TryGetAsset(queue[i], out var asset))
            {
                asset.Creature.Hover();
            }
        }

        base.CallUpdate();
    }
}

/*
 * Drags and throws one dice roll, chosen by SetRoll before the switch. While the left button is
 * held, the roll's dice gather under the cursor; releasing the button throws them and returns to
 * the default tool. End also throws when no release has thrown first, so leaving the tool by other
 * means still throws the roll. Back clears the roll's dice before switching.
 */
using Unity.Physics;
using UnityEngine;
using UnityEngine.InputSystem;

public class DiceBoardTool : BoardTool
{
    [SerializeField] private SerializableCollisionQueryFilter _diceRayCastLayers;
    [SerializeField] private float _clampedMagnitude = 17f;
    [SerializeField] private float _rollMultiplier = 0.75f;

    int _diceRollId;
    bool _hasRolled = false;

    public override void End()
    {
        if (!_hasRolled)
        {
            PhotonSimpleSingletonBehaviour<DiceManager>.Instance.ThrowDice(_diceRollId);
        }
        base.End();
    }

    public override void Begin()
    {
        base.Begin();
        _hasRolled = false;
    }

    public override void Back()
    {
        PhotonSimpleSingletonBehaviour<DiceManager>.Instance.ClearAllDice(_diceRollId);
        SwitchToOwnDefaultTool();
    }

    public override bool ShouldRightClickGoBack()
    {
        return false;
    }

    public void SetRoll(int diceRollId)
    {
        _diceRollId = diceRollId;
    }

    /// <summary>
    /// Click events keep arriving while the cursor is over UI, so a drag across UI still gathers
    /// the dice.
    /// </summary>
    public override bool ReceiveEventsOnUIHover() => true;
    public override void OnCameraClick(CameraController.CameraClickEvent click)
    {
        if (click.buttonID == 0)
        {
            switch (click.interactionType)
            {
                case CameraController.ClickEventInteraction.WHILE_DOWN:
                    BouncePhysics.HitInfo hit;
                    if (CameraController.Raycast.GetRayPoint(out hit, _diceRayCastLayers))
                    {
                        // The gather point is 3 units back toward the camera from the hit, so a
                        // hit 10 units away gives a point at 7. Without a hit, the ground plane
                        // distance is used instead.
                        PhotonSimpleSingletonBehaviour<DiceManager>.Instance.GatherDice(click.ray.GetPoint(hit.distance - 3f), _diceRollId);
                    }
                    else
                    {
                        PhotonSimpleSingletonBehaviour<DiceManager>.Instance.GatherDice(click.ray.GetPoint(click.groundPlaneDistance - 3f), _diceRollId);
                    }
                    break;

                case CameraController.ClickEventInteraction.UP:
                    PhotonSimpleSingletonBehaviour<DiceManager>.Instance.ThrowDice(_diceRollId);
                    _hasRolled = true;
                    BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(); // Reset the current tool back to normal
                    break;
            }
        }
    }
}

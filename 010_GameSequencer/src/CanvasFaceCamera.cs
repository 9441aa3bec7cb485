using Unity.Mathematics;
using UnityEngine;

public class CanvasFaceCamera : MonoBehaviour
{
    [SerializeField] private ActionTimeline _actionTimeline;
    [SerializeField] private Creature.HookTransform _hook;

    private void LateUpdate()
    {
        if (ActiveCameraManager.ActiveCamera != null)
        {
            // Puts the canvas on the creature hook each frame, scales it with the creature, then
            // turns it to face the active camera.
            Transform hook = _actionTimeline.Creature.GetHook(_hook);
            Transform t = transform;
            t.position = hook.position;
            t.localScale = new float3(_actionTimeline.Creature.Scale);

            transform.LookAt(ActiveCameraManager.ActiveCamera.transform.position);
        }
    }
}

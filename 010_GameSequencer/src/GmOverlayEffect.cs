/*
 * Adds a command buffer to the main camera while enabled. The buffer binds the bindable render
 * texture and clears its color to a mid gray, leaving depth intact. Disabling removes the buffer
 * from the same camera event.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GmOverlayEffect : MonoBehaviour
{
    private CameraEvent _event = CameraEvent.AfterGBuffer;
    private Camera _cam;
    private CommandBuffer _bccommand;
    private CommandBuffer _speccommand;

    private void OnEnable()
    {
        // The camera is cached so that OnDisable removes the buffer from the camera it was added
        // to.
        _cam = CameraController.GetCamera();

        _bccommand = new CommandBuffer();
        _bccommand.name = "GM Overlay";
        _bccommand.SetRenderTarget(BuiltinRenderTextureType.BindableTexture);
        _bccommand.ClearRenderTarget(false, true, new Color(0.3f, 0.3f, 0.3f, 1));

		_cam.AddCommandBuffer(CameraEvent.AfterEverything, _bccommand);
	}

	private void OnDisable()
	{
		if (_cam != null)
		{
			// The buffer is added and removed at AfterEverything; removal
			// only matches when both events are the same.
			_cam.RemoveCommandBuffer(CameraEvent.AfterEverything, _bccommand);
			if (_speccommand != null)
				_cam.RemoveCommandBuffer(_event, _speccommand);
		}

		_cam = null;
	}
}

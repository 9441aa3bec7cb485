// The BuilderScene's thumbnail camera for the cutscene shots (see BuilderScene.cs): CameraController.RenderThumbnail
// hands it a shot, it moves under the cutscene camera root it makes and renders (the renderer's pixels: a blank
// texture here).
using UnityEngine;
using static Start.SceneBuild;

namespace Start
{
    public static partial class BuilderScene
    {
        /// <summary>The rig's ScreengrabThumbnail with its camera.</summary>
        static void ScreenGrab(CameraController controller)
        {
            var grab = Object("ScreenGrab", controller.transform, typeof(Camera), typeof(ScreengrabThumbnail)).GetComponent<ScreengrabThumbnail>();
            Set(grab, "_camera", grab.GetComponent<Camera>());
            Set(controller, "_screenGrabObject", grab);
        }
    }
}

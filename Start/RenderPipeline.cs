// The game's render pipeline, as far as the scripts take part in it (the pipeline itself is not in the parts): each frame,
// after the late updates, the engine renders the active camera, and the pipeline gives the board its per-camera render
// step (BoardSessionManager.Render: the bookmarks' names over the board, the placeable lights for the camera, the
// board's shader state). What the GPU would draw stays with the renderer stand-in.
using UnityEngine;

namespace Start
{
    public static class RenderPipeline
    {
        public static void Render()
        {
            Camera camera = ActiveCameraManager.ActiveCamera;
            if (camera != null && BoardSessionManager.HasInstance)
                BoardSessionManager.Instance.Render(camera);
        }
    }
}

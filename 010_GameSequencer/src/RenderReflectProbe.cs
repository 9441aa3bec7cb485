/*
 * Renders one assigned object into all six faces of a cubemap render texture every frame, using
 * this object's camera only for its projection and view matrices. Awake records a command buffer
 * that clears to blue and draws the object's renderer with its shared material. LateUpdate then
 * turns the transform toward each face axis in turn and replays that buffer with the camera's
 * matrices loaded.
 */
using UnityEngine;
using UnityEngine.Rendering;
public class RenderReflectProbe : MonoBehaviour
{
    [SerializeField] RenderTexture renderTexture;

    // The gameobject to render into the cubemap
    [SerializeField] GameObject go;

    [SerializeField] Camera camera;

    CommandBuffer cb;
    Vector3 pos;

    void Awake()
    {
        // This replaces any serialized camera, so the component must sit on a GameObject that has
        // a Camera. The camera is disabled so that it does not also render on its own.
        camera = GetComponent<Camera>();
        camera.orthographicSize = 3;
        camera.targetTexture = renderTexture;
        camera.enabled = false;

        cb = new CommandBuffer();
        cb.ClearRenderTarget(true, true, Color.blue);

        Renderer goRenderer = go.GetComponent<Renderer>();
        Material goMaterial = go.GetComponent<Renderer>().sharedMaterial;
        cb.DrawRenderer(goRenderer, goMaterial);
    }

    void LateUpdate()
    {
        pos = transform.position;
        Render(CubemapFace.NegativeX, Vector3.left, Vector3.up);
        Render(CubemapFace.NegativeY, Vector3.down, Vector3.forward);
        Render(CubemapFace.NegativeZ, Vector3.back, Vector3.up);
        Render(CubemapFace.PositiveX, Vector3.right, Vector3.up);
        Render(CubemapFace.PositiveY, Vector3.up, Vector3.back);
        Render(CubemapFace.PositiveZ, Vector3.forward, Vector3.up);
    }

    /**
        * Render a face of the cubemap.
        */
    void Render(CubemapFace face, Vector3 forward, Vector3 up)
    {
        Graphics.SetRenderTarget(renderTexture, 0, face);
        // LookAt rotates this transform itself, so after LateUpdate it is left facing along the
        // last face's forward axis, +Z.
        transform.LookAt(pos + forward, up);
        GL.LoadProjectionMatrix(GL.GetGPUProjectionMatrix(camera.projectionMatrix, true));
        GL.modelview = camera.worldToCameraMatrix;
        Graphics.ExecuteCommandBuffer(cb);
    }
}

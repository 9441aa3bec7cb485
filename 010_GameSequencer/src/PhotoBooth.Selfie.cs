/*
 * Renders a creature into a texture from a chosen camera pose, at a fixed spot away from the
 * scene. TakeSelfie turns off the scene light and activates the booth, and a finally block
 * restores both even if rendering throws. SetupAndTakeSelfie moves the character parent to the
 * booth's pose, points the camera and renders, then puts the parent back. TakePicture renders into
 * a temporary render texture and reads the pixels into a new Texture2D.
 */
using Bounce.Mathematics;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;

[ExecuteInEditMode]
public class PhotoBooth : MonoBehaviour
{
    [SerializeField] private Camera _camera;
    [SerializeField] private Light _sceneLight;
    private Transform _transform;

    void Awake()
    {
        Init();
    }

    /// <summary>
    /// Places the booth at (20,20,20). TakePicture calls this too, so the pose holds even when
    /// Awake has not run in edit mode.
    /// </summary>
    private void Init()
    {
        _transform = transform;
        _transform.SetPositionAndRotation(new Vector3(20, 20, 20), Quaternion.identity);
    }

    public Texture2D TakeSelfie(Transform characterParent, Transform target, int2 size)
    {
        _sceneLight.enabled = false;

        gameObject.SetActive(true);
        try
        {
            return SetupAndTakeSelfie(characterParent, target, size);
        }
        finally
        {
            _sceneLight.enabled = true;
            gameObject.SetActive(false);
        }
    }

    private Texture2D SetupAndTakeSelfie(Transform characterParent, Transform target, int2 size)
    {
        var pos = characterParent.transform.position;
        var rot = characterParent.rotation;
        characterParent.SetPositionAndRotation(_transform.position, _transform.rotation);

        // The camera sits half a unit behind the target along the target's forward axis and takes
        // the target's rotation. A far clip plane of 3 drops anything more than 3 units from the
        // camera.
        _camera.transform.SetPositionAndRotation(target.position - target.forward * 0.5f, target.rotation);
        _camera.farClipPlane = 3;
        _camera.fieldOfView = 30;

        var img = TakePicture(size);

        characterParent.SetPositionAndRotation(pos, rot);

        return img;
    }

    private Texture2D TakePicture(int2 size)
    {
        Init();
        
        _camera.gameObject.SetActive(true);
        
        var (width, height) = size;
        var tex = new Texture2D(width, height);

        var rt = RenderTexture.GetTemporary(width, height, 16);
        rt.Create();

        _camera.targetTexture = rt;
        // The camera is disabled so that it draws only on this explicit Render call.
        _camera.enabled = false;
        _camera.Render();

        // ReadPixels reads from the active render texture, so the active target is swapped in and
        // then restored.
        var priorTarget = RenderTexture.active;
        RenderTexture.active = rt;

        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, false);
        // Uploads the pixels and builds mipmaps, and keeps the texture readable.
        tex.Apply(true, false);

        RenderTexture.active = priorTarget;

        _camera.targetTexture = null;
        RenderTexture.ReleaseTemporary(rt);

        _camera.gameObject.SetActive(false);

        return tex;
    }
}

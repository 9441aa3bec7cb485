/*
 * Renders small thumbnails with a dedicated, normally disabled camera kept in a singleton. Each
 * static entry point stages a subject and aims the camera, setting clip distance, background and
 * FOV. It then calls TakePicture or TakePictureWithoutTransform, which render once into a shared
 * render texture and copy it into a new Texture2D. Init must run before any capture, and each
 * capture method calls it.
 */
using Bounce.Singletons;
using UnityEngine;

[SingletonResource("_Photobooth")]
public class Photobooth : SingletonBehaviour<Photobooth>
{
    [SerializeField] private UnityEngine.Camera _camera;
    [SerializeField] private GameObject _backgroundQuad;

    private RenderTexture _rt;

    /// <summary>
    /// The character is moved to the booth and restored afterwards. The target is read after the
    /// move, so it is expected to move with the character. Random Y/Z jitter varies each shot, and
    /// the 3-unit far clip limits the scene drawn behind the subject.
    /// </summary>
    public static Texture2D TakeSelfie(GameObject character, Transform target)
    {
        Vector3 prevPos = character.transform.position;
        Quaternion prevRot = character.transform.rotation;

        character.transform.position = Instance.transform.position;
        character.transform.rotation = Instance.transform.rotation;

        Instance._camera.transform.position = target.position + new Vector3(-0.4f, Random.Range(-0.3f, 0.3f), Random.Range(-0.15f, 0.2f));
        Instance._camera.transform.LookAt(target);

        Instance._camera.farClipPlane = 3f;
        Instance._backgroundQuad.SetActive(true);
        Instance._camera.fieldOfView = 30;

        Texture2D value = Instance.TakePicture();

        character.transform.position = prevPos;
        character.transform.rotation = prevRot;
        return value;
    }
    

    public static Texture2D TakePlaceablePicture(GameObject _prefab, Vector3 lookAt,Vector3 cameraPosition)
    {
        // Renderers are merged into one bounds and set not to receive shadows. With no renderers
        // the bounds stay at their default, centred on the world origin with zero size.
        GameObject go = Instantiate(_prefab, Instance.transform.position, Instance.transform.rotation);

        var bound = default(Bounds);

        var rendrersInChildren = go.GetComponentsInChildren<Renderer>();

        for (int i = 0;i < rendrersInChildren.Length;i++)
        {
            rendrersInChildren[i].receiveShadows = false;

            if (i == 0)
            {
                bound = rendrersInChildren[i].bounds;
            }
            else
            {
                bound.Encapsulate(rendrersInChildren[i].bounds);
            }
        }

        // The camera backs off diagonally by 1.5 times the bounds' diagonal: a 2-unit diagonal
        // gives an offset of (-3, 3, -3).
        Instance._camera.transform.position = go.transform.position + new Vector3(-1.0f,1.0f,-1.0f) * Vector3.Distance(bound.min,bound.max) * 1.5f;
        Instance._camera.transform.LookAt(bound.center);

        Instance._camera.farClipPlane = 100f;
        Instance._backgroundQuad.SetActive(false);


        Instance._camera.fieldOfView = 20;


        Texture2D texture2D = Instance.TakePicture();

        // Hidden at once because Destroy is deferred. In edit mode outside play, only
        // DestroyImmediate is allowed.
        go.SetActive(false);

        if (Application.isEditor && !Application.isPlaying)
        {
            DestroyImmediate(go);
        }
        else
        {
            Destroy(go);
        }

        return texture2D;
    }

    /// <summary>
    /// Aims at existing scene geometry without moving the booth, with a far clip large enough for
    /// big areas.
    /// </summary>
    public static Texture2D TakePictureOfBounds(Bounds bound)
    {
        Instance._camera.transform.position = bound.center + new Vector3(-1f, 1f, -1f) * Vector3.Distance(bound.min, bound.max) * 1.5f;
        Instance._camera.transform.LookAt(bound.center);

        Instance._camera.farClipPlane = 1000f;
        Instance._backgroundQuad.SetActive(false);


        Instance._camera.fieldOfView = 20;


        return Instance.TakePictureWithoutTransform();
    }

    public static Camera Cam => Instance._camera;

    protected override void Awake()
    {
        Init();
    }

    /// <summary>
    /// The booth sits at (100,100,100), away from the scene, unless setTransform is false. The
    /// 128x128 target with a 16-bit depth buffer is created once. The camera is disabled so it
    /// renders only through explicit Render calls.
    /// </summary>
    public void Init(bool setTransform = true)
    {
        if (setTransform)
        {
            transform.position = new Vector3(100, 100, 100);
        }

        if (_rt == null)
        {
            _rt = new RenderTexture(128, 128, 16);
            _rt.Create();
            _camera.targetTexture = _rt;
            _camera.enabled = false;
        }
    }

    public Texture2D TakePicture()
    {
        Init();
        _camera.gameObject.SetActive(true);
        Texture2D image = new Texture2D(128, 128);
        _camera.Render();

        // The previous active render texture is restored after reading, because ReadPixels copies
        // from whichever texture is active.
        var active = RenderTexture.active;

        RenderTexture.active = _rt;

        image.ReadPixels(new Rect(0, 0, _rt.width, _rt.height), 0, 0);
        // Builds mipmaps and drops the CPU-side copy, so the result can no longer be read from
        // script.
        image.Apply(true, true);

        RenderTexture.active = active;

        _camera.gameObject.SetActive(false);

        return image;
    }

    public Texture2D TakePictureWithoutTransform()
    {
        Init(false);
        _camera.gameObject.SetActive(true);
        Texture2D image = new Texture2D(256, 256);
        _camera.Render();

        var active = RenderTexture.active;

        RenderTexture.active = _rt;

        image.ReadPixels(new Rect(0, 0, _rt.width, _rt.height), 0, 0,false);
        // Unlike TakePicture, the texture stays readable and no mipmaps are built.
        image.Apply(false);

        RenderTexture.active = active;

        _camera.gameObject.SetActive(false);

        return image;
    }
}

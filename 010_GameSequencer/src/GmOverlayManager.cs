/*
 * Fades a GM overlay post-process effect in and out and shows the GM-only layer while the overlay
 * is on. Highlight objects register through Add and Remove. Each frame, Update moves a fade timer,
 * sets the effect blend from a curve, and rebuilds a command buffer that draws every eligible
 * highlight into a temporary target, exposed to shaders as G_CreatureMap before lighting.
 * SetEnabled changes the camera mask, the G_ShowOverride global and the board tool. The GameObject
 * switches itself off once the fade reaches zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class GmOverlayManager : SingletonBehaviour<GmOverlayManager>
{
    /// <summary>
    /// This is the layer index for objects visible only with the overlay; the camera mask bit is 1
    /// &lt;&lt; 22.
    /// </summary>
    public const int _LAYER_GMONLY = 22;
    /// <summary>
    /// This records the time of the last ToggleOpen so ToggleClose can ignore releases within half
    /// a second.
    /// </summary>
    private float timestamp;
    public static bool IsEnabled { get; private set; }

    public static void Open()
    {
        if (!IsEnabled && HasInstance)
        {
            Instance.SetEnabled(true);
        }
    }

    public static void Close()
    {
        if (IsEnabled && HasInstance)
        {
            Instance.SetEnabled(false);
        }
    }

    private List<GmOverlayObjHighlight> m_HighLightObjLookup = new List<GmOverlayObjHighlight>();

    /// <summary>
    /// Removing first keeps each object in the list at most once. Clearing the buffer makes the
    /// next Update rebuild it with the new list.
    /// </summary>
    public void Add(GmOverlayObjHighlight o)
    {
        Remove(o);
        m_HighLightObjLookup.Add(o);
        ClearBuffer();
    }

    public void Remove(GmOverlayObjHighlight o)
    {
        m_HighLightObjLookup.Remove(o);
        ClearBuffer();
    }

    private GMOverlayEffect _overlayEffect;
    private PostProcessVolume _volume;
    [SerializeField]
    private AnimationCurve _appearCurve;

    private CommandBuffer _characterBuffer;

    private Camera _cam;

    /// <summary>
    /// SetEnabled is called with notify false, so no GUI update, camera mask change or tool switch
    /// happens during Awake. The blend starts at 0 and G_ShowOverride is reset to 0.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        SetEnabled(false, false);

        _volume = GetComponent<PostProcessVolume>();
        _overlayEffect = _volume?.profile.GetSetting<GMOverlayEffect>();
        _overlayEffect?.blend.Override(0);
        Shader.SetGlobalFloat("G_ShowOverride", 0f);
    }

    public static void ForceClear()
    {
        if (Instance._characterBuffer != null)
        {
            Instance.ClearBuffer();
        }
    }

    private void OnDisable()
    {
        if (_characterBuffer != null)
        {
            ClearBuffer();
        }
    }

    /// <summary>
    /// The camera is fetched again on each call. The buffer is only dropped when both a camera and
    /// a buffer exist, so it is never removed from a null camera.
    /// </summary>
    private void ClearBuffer()
    {
        _cam = CameraController.GetCamera();

        if (_cam != null && _characterBuffer != null)
        {
            _cam.RemoveCommandBuffer(CameraEvent.BeforeLighting, _characterBuffer);
            _characterBuffer = null;
        }
    }

    float _timer;
    private void Update()
    {
        if (_cam == null)
        {
            _cam = CameraController.GetCamera();
        }

        if (_cam == null)
        {
            return;
        }

        // The timer rises 4 units per second while enabled and falls 8 per second otherwise, so
        // fading in takes 0.25 seconds and fading out 0.125 seconds.
        _timer += (IsEnabled ? 1f * Time.deltaTime * 4 : -1f * Time.deltaTime * 8);

        _overlayEffect.blend.value = _appearCurve.Evaluate(_timer);

        // The buffer is removed every frame and rebuilt below, so moved, added or hidden
        // highlights show up on the next frame.
        ClearBuffer();

        _timer = Mathf.Clamp01(_timer);

        // At zero the GameObject deactivates, which stops Update. SetEnabled(true) is what
        // activates it again.
        if (_timer == 0)
        {
            gameObject.SetActive(false);
        }

        if (_characterBuffer == null)
        {
            _characterBuffer = new CommandBuffer();
            _characterBuffer.name = "_characterHighlightBuffer";

            var blackTexture1 = Shader.PropertyToID("_Temp1");

            // The temporary target matches the camera size (-1, -1) and has a 24-bit depth. It is
            // cleared to transparent black so that undrawn pixels carry nothing.
            _characterBuffer.GetTemporaryRT(blackTexture1, -1, -1, 24, FilterMode.Bilinear);
            _characterBuffer.SetRenderTarget(blackTexture1);
            _characterBuffer.ClearRenderTarget(true, true, new Color(0, 0, 0, 0));

            for (int i = 0; i < m_HighLightObjLookup.Count; i++)
            {
                var o = m_HighLightObjLookup[i];

                var pos = o.transform.position;

                // An object is skipped when it is above the hide volume's lowest y, when it is
                // inactive, or when it is more than 12 units from the camera controller.
                if (pos.y > CameraController.GetHideVolumeBounds().min.y ||
                    !o.gameObject.activeInHierarchy ||
                    Vector3.Distance(pos, CameraController.ControllerPosition) > 12)
                {
                    continue;
                }

                var rends = o.GetRenderers();

                for (int j = 0; j < rends.Length; j++)
                {
                    if (rends[j].gameObject.activeInHierarchy)
                        _characterBuffer.DrawRenderer(rends[j], o.GetDrawMaterial());
                }
            }

            // Shaders read the mask through G_CreatureMap. It is registered before lighting so
            // that lighting passes can sample it.
            _characterBuffer.SetGlobalTexture("G_CreatureMap", blackTexture1);

            _cam.AddCommandBuffer(CameraEvent.BeforeLighting, _characterBuffer);
        }
    }

    public void ToggleOpen()
    {
        timestamp = Time.time;
        if (!IsEnabled)
        {
            SetEnabled(true);
        }
        else
        {
            SetEnabled(false);
        }
    }

    /// <summary>
    /// This closes the overlay only if more than 0.5 seconds have passed since the last ToggleOpen.
    /// A quick press and release leaves the toggled state as it is, while a longer hold closes the
    /// overlay on release.
    /// </summary>
    public void ToggleClose()
    {
        if (Mathf.Abs(timestamp - Time.time) > .5f)
            SetEnabled(false);
    }

    /// <summary>
    /// IsEnabled changes at once, while the visible fade follows in Update. Disabling does not
    /// deactivate the GameObject here, because Update does that once the fade reaches zero.
    /// </summary>
    private void SetEnabled(bool value, bool notify = true)
    {
        IsEnabled = value;

        if (value)
        {
            gameObject.SetActive(true);
        }
        if (notify)
        {
            SingletonBehaviour<GUIManager>.Instance.UpdateUIVisibility();

            if (value)
            {
                CameraController.GetCamera().cullingMask |= (1 << _LAYER_GMONLY);

                Shader.SetGlobalFloat("G_ShowOverride", 1f);
            }
            else
            {
                CameraController.GetCamera().cullingMask &= ~(1 << _LAYER_GMONLY);

                // G_ShowOverride stays at 1 while the board builder is active.
                if (!BoardBuilder.InBuilderMode)
                {
                    Shader.SetGlobalFloat("G_ShowOverride", 0f);
                }

                // Closing the overlay always returns to the default board tool.
                BoardToolManager.Instance.SwitchToTool<DefaultBoardTool>(BoardToolManager.Type.Normal);
            }
        }
    }
}

/*
 * Holds the height of the build plane used to place tiles and props, and a preview height that
 * takes over while previewing. Heights snap to a 0.25 grid for tiles and a 0.01 grid for props.
 * They are exposed as values and as planes, and changes are announced through static events. In
 * build mode, each late update redraws the grid at the current tile height and, when LockToCamera
 * is set, follows the camera controller's height.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class BuildPlane : MonoBehaviour
{
    public const float _PROP_INTERVAL = 0.01f;
    public const float _TILE_INTERVAL = 0.25f;
    
    [SerializeField] private QuadGridHandler _gridHandler;

    public bool LockToCamera;

    [SerializeField]
    private bool _isEnabled;

    private bool _isPreviewing;
    private float _previewHeight;

    private float _actualHeight;

    public bool IsPreview => _isPreviewing;
    public bool IsInUse => _isEnabled || _isPreviewing;
    
    public static event Action<float> OnBuildHeightChange;
    public static event Action<float> OnBuildHeightPropChange;
    public static event Action<bool> OnEnabledChange;

    public float Height
    {
        get
        {
            // When the plane is neither enabled nor previewing, the height is 0. Example: a raw
            // height of 0.6 gives round(2.4) * 0.25 = 0.5 here, while PropHeight gives round(60) *
            // 0.01 = 0.6.
            if (!IsInUse)
                return 0;

            var actual = _isPreviewing
                ? _previewHeight
                : _actualHeight;
            return actual != 0 ? math.round(actual / _TILE_INTERVAL) * _TILE_INTERVAL : 0f;
        }
    }

    public float PropHeight
    {
        get
        {
            if (!IsInUse)
                return 0;

            var actual = _isPreviewing
                ? _previewHeight
                : _actualHeight;
            return actual != 0 ? math.round(actual / _PROP_INTERVAL) * _PROP_INTERVAL : 0f;
        }
    }

    /// <summary>
    /// A plane with a downward normal and distance Height holds exactly the points where y equals
    /// Height.
    /// </summary>
    public Plane GetPlane() => new Plane(Vector3.down, Height);

    public Plane GetPropPlane() => new Plane(Vector3.down, PropHeight);

    public void EnableBuildPlane(bool value)
    {
        if (_isEnabled != value)
        {
            _isEnabled = value;
            OnEnabledChange?.Invoke(value);
        }
    }

    public void SetHeight(float height)
    {
        // Events fire only when the raw height changes, and they carry the snapped tile and prop
        // values.
        if (_actualHeight != height)
        {
            _actualHeight = height;
            OnBuildHeightChange?.Invoke(height == 0 ? 0 : math.round(height / _TILE_INTERVAL) * _TILE_INTERVAL);
            OnBuildHeightPropChange?.Invoke(height == 0 ? 0 : math.round(height / _PROP_INTERVAL) * _PROP_INTERVAL);
        }
    }

    /// <summary>
    /// Preview height overrides the set height while enabled; the showEditButtons flag is not used.
    /// </summary>
    public void PreviewBuildPlane(bool enable, float height = 0, bool showEditButtons = false)
    {
        _previewHeight = height;
        _isPreviewing = enable;
    }

    private void ApplyShowGrid(float height)
    {
        var pos = MouseManager.CalculateBuildHeightPosition();
        pos.y = height;
        _gridHandler.ShowGrid(pos);
    }

    public void LateUpdate()
    {
        // Nothing happens outside build mode, and that includes following the camera.
        if (!BoardBuilder.InBuilderMode) return;

        if (_isPreviewing || _isEnabled)
        {
            ApplyShowGrid(Height);
        }

        if (LockToCamera)
        {
            SetHeight(CameraController.ControllerPosition.y);
        }
    }
}

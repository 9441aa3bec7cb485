/*
 * Links two floor pins to camera heights using a fixed scale of 0.05. Pin y times 0.05 gives a
 * height, and a height divided by 0.05 gives a pin y, so a pin at 100 means 5 and a height of 2
 * puts a pin at 40. During the DRAG stage only, dragging the camera pin raises
 * OnCameraHeightChange and dragging the hide-plane pin calls CameraController.SetHidePlaneHeight.
 * In the other direction, OnGroundHeightChange moves the camera pin, and CameraController's
 * OnHideHeightChange event, subscribed while enabled, moves the hide-plane pin.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UI_PhotoFloorControllers : MonoBehaviour
{
    [System.Serializable]
    public class OnBoolChange : UnityEvent<bool>
    {
    }

    [System.Serializable]
    public class PinHeightChangedEvent : UnityEvent<float>
    {
    }

    [SerializeField] private int _minUnit; // the minimum Y unit
    [SerializeField] private int _maxUnit; // the max Y unit

    [SerializeField] private RectTransform _canvasTransform;

    [SerializeField] private UI_FloorPin _cameraPin;
    [SerializeField] private UI_FloorPin _hidePlanePin;
    [SerializeField] private Toggle _hidePlaneLock;

    [SerializeField] private PinHeightChangedEvent OnCameraHeightChange;
    
    private float _scaleValue = 0.05f;

    public float ScaleValue { get => _scaleValue; }

    private void Start()
    {
        // These are subscribed once in Start and never removed, unlike the CameraController event,
        // which is tied to enable and disable.
        _cameraPin.OnDragEvent += SetHeightPlane;
        _hidePlanePin.OnDragEvent += SetCutPlane;
    }

    private void OnEnable()
    {
        if (CameraController.HasInstance)
        {
            CameraController.Instance.OnHideHeightChange -= OnHideHeightChange;
            CameraController.Instance.OnHideHeightChange += OnHideHeightChange;
        }

        _hidePlaneLock.SetIsOnWithoutNotify(CameraController.HidePlaneLocked);
    }

    public void LockHidePlane(bool value)
    {
        CameraController.HidePlaneLocked = value;
    }

    private void OnDisable()
    {
        if (CameraController.HasInstance)
        {
            CameraController.Instance.OnHideHeightChange -= OnHideHeightChange;
        }
    }

    public void OnGroundHeightChange(float value)
    {
        _cameraPin.SetValue(value / _scaleValue);
    }

    private void OnHideHeightChange(float value)
    {
        _hidePlanePin.SetValue(value / _scaleValue);
    }

    public float GetHeight()
    {
        return _canvasTransform.GetHeight();
    }

    public void SetHeightPlane(UI_FloorPin.EventStage stage, float value)
    {
        if (stage == UI_FloorPin.EventStage.DRAG)
        {
            OnCameraHeightChange?.Invoke(value * _scaleValue);
        }
    }

    public void SetCutPlane(UI_FloorPin.EventStage stage, float value)
    {
        if (stage == UI_FloorPin.EventStage.DRAG)
        {
            CameraController.SetHidePlaneHeight(value * _scaleValue);
        }
    }
}

using UnityEngine;

/// <summary>
/// One measurement on the board. The indicator's handles are placed one after another; once the
/// last is placed the ruler stays on the board and a left click on one of its handles picks that
/// handle up again.
/// </summary>
public class Ruler
{
    public enum ClickResponse
    {
        NextHandle,
        Finish,
        Cancel,
        DiscardClick
    }

    private readonly RulerIndicator _indicator;
    private readonly int _handleCount;

    /// <summary>
    /// The handle following the pointer, -1 while none is.
    /// </summary>
    private int _currentHandle;

    public RulerIndicator Indicator => _indicator;

    public bool IsPlacingHandle => _currentHandle >= 0;

    public Ruler(RulerIndicator indicator)
    {
        _indicator = indicator;
        _handleCount = _indicator.Init();
        _currentHandle = 0;
        _indicator.StartSetHandle(0);
    }

    public void Update()
    {
        if (_currentHandle < 0)
        {
            return;
        }
        _indicator.SetHandle(_currentHandle, _indicator.SampleForHandle(_currentHandle));
    }

    /// <summary>
    /// A click while no handle is held only picks up the hovered handle (left button); other
    /// clicks then are discarded.
    /// </summary>
    public ClickResponse Click(int buttonId)
    {
        if (_currentHandle < 0)
        {
            var hovered = _indicator.HandleGizmoHover(CameraController.GetCameraRay());
            if (buttonId != 0 || hovered < 0)
            {
                return ClickResponse.DiscardClick;
            }
            _currentHandle = hovered;
            _indicator.StartSetHandle(hovered);
            return ClickResponse.NextHandle;
        }

        var response = _indicator.OnClick(_currentHandle, buttonId);
        switch (response)
        {
            case ClickResponse.NextHandle:
                // An indicator asking for a handle past its last one is finished.
                if (_currentHandle + 1 >= _handleCount)
                {
                    _currentHandle = -1;
                    return ClickResponse.Finish;
                }
                _currentHandle++;
                _indicator.StartSetHandle(_currentHandle);
                break;
            case ClickResponse.Finish:
                _currentHandle = -1;
                break;
        }
        return response;
    }

    public void Destroy()
    {
        Object.Destroy(_indicator.gameObject);
    }
}

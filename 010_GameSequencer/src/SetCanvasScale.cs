/*
 * Keeps a CanvasScaler's scale factor equal to GameSettings.UIScale. Awake forces
 * constant-pixel-size mode, Start applies the current value, and the OnUIScaleChange subscription
 * applies later changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SetCanvasScale : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.CanvasScaler canvasScaler;

    private void OnEnable()
    {
        // Removing before adding means the handler is never registered more than once.
        GameSettings.OnUIScaleChange          -= GameSettingsOnOnUIScaleChange;
        GameSettings.OnUIScaleChange += GameSettingsOnOnUIScaleChange;
    }

    private void OnDisable()
    {
        GameSettings.OnUIScaleChange          -= GameSettingsOnOnUIScaleChange;
    }

    void Start()
    {
        canvasScaler.scaleFactor = GameSettings.UIScale;
    }

    void Awake()
    {
        // scaleFactor only takes effect in ConstantPixelSize mode, so any other mode would ignore
        // the setting.
        if (canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ConstantPixelSize)
        {
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        }
    }

    void GameSettingsOnOnUIScaleChange(float scale)
    {
        canvasScaler.scaleFactor = scale;
    }
}

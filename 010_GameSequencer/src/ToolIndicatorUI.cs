/*
 * Singleton overlay UI for board tools: a size label that follows a world point on screen, an
 * optional text layer, and a pool of text items hired from a factory. The static members reach the
 * scene object through `_instance`, which Awake sets. Before that, the null-conditional calls do
 * nothing. UpdateSizeIndicator has no such guard and needs Awake to have run.
 */
using UnityEngine;
using TMPro;

public class ToolIndicatorUI : SingletonBehaviour<ToolIndicatorUI>
{
    [SerializeField] FactoryInspectorSetup<TextFactoryItemBehaviour> textFactory;

    [SerializeField] TextMeshProUGUI _sizeIndicator;
    [SerializeField] GameObject _textLayer;
    static ToolIndicatorUI _instance;

    static bool _textLayerEnabled;

    public static bool TextLayerEnabled
    {
        get => _textLayerEnabled;

        set
        {
            if (_textLayerEnabled != value)
            {
                // With no instance yet, only the flag is stored and no layer is toggled; setting
                // the current value again does nothing.
                _instance?._textLayer.SetActive(value);
                _textLayerEnabled = value;
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _instance = this;

        // The factory is set up here, so GetText can only hire items after Awake.
        textFactory.Setup(20);
    }

    public static void EnableSizeIndicator()
    {
        _instance?._sizeIndicator?.gameObject.SetActive(true);
    }

    public static void DisableSizeIndicator()
    {
        _instance?._sizeIndicator?.gameObject.SetActive(false);
    }

    public static void UpdateSizeIndicator(Vector3 worldPos, int width, int height)
    {
        _instance.DrawSizeImpl(worldPos, width, height);
    }

    private void DrawSizeImpl(Vector3 worldPos, int width, int height)
    {
        // For example, width 3 and height 5 give "3 x 5"; rounding up leaves whole numbers
        // unchanged.
        _sizeIndicator.text = Mathf.CeilToInt(width) + " x " + Mathf.CeilToInt(height);
        // The world point is projected to a screen point through the game camera, and the label is
        // moved to that point.
        var pos = RectTransformUtility.WorldToScreenPoint(CameraController.GetCamera(), worldPos);

        _sizeIndicator.transform.position = pos;
    }

    public static TextFactoryItemBehaviour GetText()
    {
        // With no singleton, the caller gets null and must check for it.
        if (!HasInstance)
            return null;

        return Instance.textFactory.Hire(true);
    }

    public static void ReturnText(TextFactoryItemBehaviour text)
    {
        // The item goes back to its factory; a null argument would throw here.
        text.ForceReturnToFactory();
    }
}

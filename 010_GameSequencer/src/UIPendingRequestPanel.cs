/*
 * Keeps a message panel pinned on screen above a world object. Display sets the text, opens the
 * UIPanel, stores the target and offset, and then every Update projects the target's position plus
 * the offset to screen space through the game camera. Once the target is missing or destroyed, the
 * panel is closed.
 */
using TMPro;
using UnityEngine;

public class UIPendingRequestPanel : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _txtMessage;

    private UIPanel _uiPanel;

    /// <summary>
    /// The default offset of one unit up is replaced by every Display call.
    /// </summary>
    private Vector3 _followOffset = new Vector3(0f, 1.0f, 0f);
    private Vector3 _worldPos;
    private Transform _folowTransform;

    public void Display(string message, Transform followTransform, Vector3 offset)
    {
        _txtMessage.text = message;

        _uiPanel = GetComponent<UIPanel>();
        _uiPanel.Open();

        _folowTransform = followTransform;
        _followOffset = offset;

        UpdateWorldPosition();

        // The layout is rebuilt so the panel's size fits the new text.
        UnityEngine.UI.LayoutRebuilder.MarkLayoutForRebuild(GetComponent<RectTransform>());
    }

    public void Close()
    {
        _uiPanel.Close();
    }

    void Update()
    {
        UpdateWorldPosition();
    }

    private void UpdateWorldPosition()
    {
        if(_folowTransform != null)
        {
            // The Unity null check also fails for a destroyed target; while no target is set,
            // Close is called on every Update.
            transform.position = RectTransformUtility.WorldToScreenPoint(CameraController.GetCamera(), _folowTransform.position + _followOffset);
        }
        else
        {
            Close();
        }
    }
}

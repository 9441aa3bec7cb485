/*
 * Shows one history entry whose height follows its text. On click it moves the camera to the
 * entry's focus, trying the creature's board asset first, then its stored creature data, then a
 * fixed position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIHistoryListItem : FactoryItemBehaviour
{
    [SerializeField] private TextMeshProUGUI _text;
    [SerializeField] private RectTransformTweener _tweener;

    private RectTransform _rect;
    private Vector3? _focusPosition;
    private CreatureGuid _focusCreatureGuid;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
    }

    public void Init(string content, Vector3? focusPos, CreatureGuid focusCreatureId)
    {
        _text.text = content;
        _focusPosition = focusPos;
        _focusCreatureGuid = focusCreatureId;

        // Height is the text's preferred height plus 10 units of padding, e.g. 42 becomes 52.
        float newHeight = _text.preferredHeight;
        _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, newHeight + 10f);
        _tweener.TweenBackwards();
    }

    public void Clicked()
    {
        // Each branch returns, so only the first source found is used; if none is available, the
        // camera does not move.
        if (CreaturePresenter.TryGetAsset(_focusCreatureGuid, out CreatureBoardAsset asset))
        {
            CameraController.LookAtTarget(asset.transform.position);
            return;
        }

        if (CreatureManager.TryGetCreatureData(_focusCreatureGuid, out CreatureDataV2 data))
        {
            CameraController.LookAtTarget((Vector3)data.Position);
            return;
        }

        if (_focusPosition.HasValue)
        {
            CameraController.LookAtTarget(_focusPosition.Value);
        }
    }
}

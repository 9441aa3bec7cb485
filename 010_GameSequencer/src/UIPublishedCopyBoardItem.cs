/*
 * Pooled row for one published board: it shows the board's name and share link, with the link
 * masked as a password until toggled. Publish toggles and delete clicks are reported through
 * events to the owning list. Returning to the pool clears the id, handlers and text, so a reused
 * row carries nothing over from its previous board.
 */
using System;
using Bounce.Unmanaged;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIPublishedCopyBoardItem : FactoryItemBehaviour
{
    [SerializeField, Header("References")] private TextMeshProUGUI title = null;
    [SerializeField] private Toggle togglePublish = null;
    [SerializeField] private Button deleteButton = null;
    [SerializeField] private UIListIClickEvents clickEvent = null;

    [SerializeField, Header("Code Display")]
    private TMP_InputField input = null;

    [NonSerialized]
    public RectTransform rect;

    private UIInviteCodes.InviteItem _inviteItem;
    public NGuid Id;

    public event Action<UIPublishedCopyBoardItem> OnDelete;

    public event Action<UIPublishedCopyBoardItem, bool> OnPublishChanged;

    public void Setup(string copyName, string shareLink, bool isPublished, NGuid id)
    {
        Id = id;
        title.SetText(copyName);
        input.SetTextWithoutNotify(shareLink);
        input.contentType = TMP_InputField.ContentType.Password;
        input.ForceLabelUpdate();
        // Silent, so setting up a row does not echo its current state back as a publish change.
        TogglePublish(isPublished, true);
    }

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
    }

    public void Delete()
    {
        OnDelete?.Invoke(this);
    }

    public void TogglePublish(bool value)
    {
        TogglePublish(value, false);
    }

    public void TogglePublish(bool value, bool silent)
    {
        // Delete is offered only while the board is unpublished.
        deleteButton.gameObject.SetActive(!value);
        clickEvent.SelectWithoutNotification(value);
        togglePublish.SetIsOnWithoutNotify(value);
        if (!silent)
            OnPublishChanged?.Invoke(this, value);
    }

    protected override void OnReturnToFactory()
    {
        Id = default;
        // Dropping the handlers stops a recycled row from calling its previous owner.
        OnDelete = null;
        OnPublishChanged = null;
        _inviteItem = null;
        input.text = "";
        base.OnReturnToFactory();
    }

    public void OnToggleCodeHide()
    {
        input.contentType = input.contentType == TMP_InputField.ContentType.Password
            ? TMP_InputField.ContentType.Standard
            : TMP_InputField.ContentType.Password;
        input.ForceLabelUpdate();
    }
}

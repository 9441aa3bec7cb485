/*
 * Shows whether board or creature changes are still waiting to be pushed, and lets the user push
 * them at once. Two static events each feed one cached flag, and every change recomputes the
 * combined flag. That flag decides which of two images is active and what the hover text says. A
 * click is refused while creature or sector uploads are running; otherwise it forces a save and
 * enqueues all board changes.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class PersistBoardButton : MonoBehaviour
{
    [SerializeField]
    private GameObject _persistImage;

    [SerializeField]
    private GameObject _willAutoPersistImage;

    [SerializeField]
    private MouseTextOnHover _mouseTextOnHover;

    private bool _creatureSyncStatus;

    private bool _boardSyncStatus;

    void Start()
    {
        // Both flags start false, so before any event arrives the button shows the
        // no-unsaved-changes state.
        UpdateActiveImage();
    }

    private void OnEnable()
    {
        // Removing before adding leaves exactly one subscription, even if OnEnable runs again
        // without OnDisable in between.
        CreatureManager.OnRequiresSyncStatusChanged -= OnCreatureSyncStatusChanged;
        CreatureManager.OnRequiresSyncStatusChanged += OnCreatureSyncStatusChanged;

        BoardSyncManager.OnRequiresSyncStatusChanged -= OnBoardSyncStatusChanged;
        BoardSyncManager.OnRequiresSyncStatusChanged += OnBoardSyncStatusChanged;
    }

    private void OnDisable()
    {
        CreatureManager.OnRequiresSyncStatusChanged -= OnCreatureSyncStatusChanged;
        BoardSyncManager.OnRequiresSyncStatusChanged -= OnBoardSyncStatusChanged;
    }

    private void OnCreatureSyncStatusChanged(bool status)
    {
        _creatureSyncStatus = status;
        UpdateActiveImage();
    }

    private void OnBoardSyncStatusChanged(bool status)
    {
        _boardSyncStatus = status;
        UpdateActiveImage();
    }

    private void UpdateActiveImage()
    {
        // Either source is enough: board false and creature true gives true.
        var requiresSync = _boardSyncStatus || _creatureSyncStatus;

        // The images are swapped only when both are assigned, but the hover text below is updated
        // either way.
        if (_persistImage != null && _willAutoPersistImage != null)
        {
            _willAutoPersistImage.SetActive(requiresSync);
            _persistImage.SetActive(!requiresSync);
        }

        _mouseTextOnHover.mouseHoverText = requiresSync ? $"Will push unsaved changes shortly. Click to push now." : "No unsaved changes";
    }

    public void OnClick()
    {
        if (CreatureUploadManager.IsSyncing || SectorUploadManager.HasOngoingUploads)
        {
            SystemMessage.DisplayInfoText($"Can't request push yet, board is already saving", 4f);
            return;
        }

        BoardSessionManager.ForceSaveAndEnqueueAllBoardChanges();
    }
}

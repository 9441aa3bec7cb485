/*
 * Drives the cutscene panel. Init subscribes to play-mode, cutscene-list, GM-block and party-GM
 * events and builds a pooled factory of UI_CamCacheItem thumbnails. Entering the Cutscene play
 * mode shows and opens the panel, with GM tools shown only in GM mode; leaving that mode hides and
 * closes it. Thumbnails are rebuilt from scratch, either from CutsceneManager.Cutscenes or, when a
 * GM block is active, from that block's cutscenes. prevGMBlock holds the last block handled, so
 * repeat notifications are skipped.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class UI_Cutscene : MonoBehaviour, IInit
{
    [SerializeField] UI_CamCacheItem _camCachePrefab = default;
    [SerializeField] private Transform _camCacheParent = default;
    [SerializeField] private Transform _camCachePoolParent = default;
    [SerializeField] private GameObject _GMTools = default;
    private Animator _animator;
    /// <summary>
    /// The hash is computed once so Open and Close can set the animator parameter without a string
    /// lookup.
    /// </summary>
    int hash_Open = Animator.StringToHash("Open");
    private SpawnFactory<UI_CamCacheItem> _factory;
    [System.Serializable] public class OnBoolChanged : UnityEngine.Events.UnityEvent<bool> { }
    [SerializeField] OnBoolChanged OnGMBlockModeChanged = default;
    [SerializeField] OnBoolChanged OnGMBlockModeChangedInverted = default;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Init must run before the panel is used, because it creates _factory. Each handler is removed
    /// before it is added, so calling Init again does not double the subscriptions.
    /// </summary>
    public void Init()
    {
        PlayMode.OnStateChange -= Instance_OnGameStateChange;
        PlayMode.OnStateChange += Instance_OnGameStateChange;
        CutsceneManager.OnCutscenesChanged -= OnCutscenesChanged;
        CutsceneManager.OnCutscenesChanged += OnCutscenesChanged;
        CutsceneManager.OnGMBlockChanged -= CutsceneManager_OnGMBlockChanged;
        CutsceneManager.OnGMBlockChanged += CutsceneManager_OnGMBlockChanged;
        PartyManager.OnPartyGmSet -= OnPartyGmSet;
        PartyManager.OnPartyGmSet += OnPartyGmSet;
        _factory = new SpawnFactory<UI_CamCacheItem>(_camCachePrefab, _camCacheParent, 5, true, _camCachePoolParent);
        _GMTools.SetActive(false);
    }

    DataModel.CinematicBlock prevGMBlock = null;
    private void CutsceneManager_OnGMBlockChanged(DataModel.CinematicBlock gmBlock, bool isDirty)
    {
        // Reacts only when the block changes or the caller marks it dirty. With no block it falls
        // back to the normal cutscene list; otherwise it shows the block's shots.
        if(prevGMBlock!= gmBlock || isDirty)
        {
            prevGMBlock = gmBlock;
            OnGMBlockModeChanged?.Invoke(gmBlock!= null);
            OnGMBlockModeChangedInverted?.Invoke(gmBlock== null);
            if (gmBlock == null)
                OnCutscenesChanged();
            else
                CreateFromGmBlock();
        }
    }

    private void OnDestroy()
    {
        PlayMode.OnStateChange -= Instance_OnGameStateChange;
        CutsceneManager.OnCutscenesChanged -= OnCutscenesChanged;
        CutsceneManager.OnGMBlockChanged -= CutsceneManager_OnGMBlockChanged;
        PartyManager.OnPartyGmSet -= OnPartyGmSet;
        prevGMBlock = null;
    }

    public void AddScreen()
    {
        CutsceneManager.AddCutscene();
    }
    void OnPartyGmSet(ClientGuid clientId)
    {
        OnCutscenesChanged();
    }

    private void OnCutscenesChanged()
    {
        NGuid lastActive = default;
        // For the party GM, the GUID of the selected thumbnail is saved before the rebuild and
        // that item is selected again afterwards, so selection survives a refresh. For other
        // clients lastActive stays default.
        if (LocalClient.IsPartyGm)
        {
            var l = _camCacheParent.childCount;
            for (int i = 0; i < l; i++)
            {
                var child = _camCacheParent.GetChild(i).GetComponent<UI_CamCacheItem>();
                if (child is not null && child.Selected)
                    lastActive = child.Id;
            }
        }

        var cutscenes = CutsceneManager.Cutscenes;
        // RemoveAll returns every thumbnail to the pool, so all entries are rebuilt in
        // CutsceneManager order.
        RemoveAll();
        var count = cutscenes.Count;
        for (int i = 0; i < count; i++)
        {
            var shot1 = cutscenes[i];
            var shot = _factory.HireItem();
            shot.Setup(this, shot1);
            if (shot1.Guid == lastActive)
            {
                shot.Select();
            }
        }
    }

    private void CreateFromGmBlock()
    {
        var block = CutsceneManager.GmBlock;
        if (block == null)
            return;

        var cutscenes= block.Cutscenes;
        RemoveAll();
        var count = cutscenes.Count;
        for (int i = 0; i < count; i++)
        {
            var shot1 = cutscenes[i];
            var shot = _factory.HireItem();
            shot.Setup(this, shot1);
            // GM block items are activated at once, rather than waiting for the render callback in
            // UI_CamCacheItem.
            shot.gameObject.SetActive(true);
        }
    }

    public void DeselectExcept(UI_CamCacheItem item)
    {
        var l = _camCacheParent.childCount;
        for (int i = 0; i < l; i++)
        {
            var child = _camCacheParent.GetChild(i).GetComponent<UI_CamCacheItem>();
            if (child is not null && child != item) child.Deselect();
        }
    }

    void RemoveAll()
    {
        // Always takes child 0. The loop relies on ForceReturnToFactory moving the child out of
        // _camCacheParent; otherwise childCount would not drop.
        while (_camCacheParent.childCount > 0)
        {
            var child = _camCacheParent.GetChild(0).GetComponent<UI_CamCacheItem>();
            if(child is not null)
                child.ForceReturnToFactory();
        }
    }

    public void CreateAndMoveShotsIntoBlock()
    {
        BoardToolManager.Instance.SwitchToTool<CinematicGMBlockPlacerBoardTool>(BoardToolManager.Type.Normal);
        // Switches to the GM block placer tool, then sets that tool's static
        // _copyCutscenesIntoBlock flag.
        CinematicGMBlockPlacerBoardTool._copyCutscenesIntoBlock = true;
    }
    void Instance_OnGameStateChange(PlayMode.State state)
    {
        // Only clients in GM mode get the GM tools and a rebuilt list; other clients see the panel
        // with the tools hidden.
        if (state.Is<PlayMode.Cutscene>())
        {
            gameObject.SetActive(true);
            if (LocalClient.IsInGmMode)
            {
                _GMTools.SetActive(true);
                OnCutscenesChanged();
            }
            else
            {
                _GMTools.SetActive(false);
            }

            Open();
        }
        else
        {
            gameObject.SetActive(false);
            this.Close();
        }
    }

    public void GoToGMBlock()
    {
        CutsceneManager.GoToGMBlock();
    }

    public void CloseGMBlock()
    {
        CutsceneManager.CloseGMBlock(false);
    }

    public void Open()
    {
        _animator.SetBool(hash_Open, true);
        var block = CutsceneManager.GmBlock;
        // Block-mode events are raised again on every open, so bound UI matches the current block
        // even if no change arrived while closed.
        OnGMBlockModeChanged?.Invoke(block != null);
        OnGMBlockModeChangedInverted?.Invoke(block == null);
        if (block != null)
            CreateFromGmBlock();
    }

    private void OnDisable()
    {
        prevGMBlock = null;
    }

    public void CancelBlockEditing()
    {
        CutsceneManager.CloseGMBlock(true);
    }

    public void Close()
    {
        // Clearing prevGMBlock lets the next GM block notification through even if the block has
        // not changed.
        prevGMBlock = null;
        _animator.SetBool(hash_Open, false);
        CutsceneManager.CloseGMBlock(false);
    }
}

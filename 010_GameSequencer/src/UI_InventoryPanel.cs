/*
 * Runs the GM inventory bar. Awake lays out a fixed column of pooled slots, and each campaign's
 * contents are restored from a local PlayerPrefs copy and then from the campaign's server
 * inventory. Once a pull finishes, SaveData repeats every 5 seconds, writing slot contents to
 * PlayerPrefs and, when they changed, arming a 5-second timer that Update uses to push them to the
 * server. Entries are stored by slot index, so restoring and saving depend on the slots keeping
 * their child order.
 */
using System.Collections.Generic;
using Bounce.Unmanaged;
using UnityEngine;

public class UI_InventoryPanel : MonoBehaviour
{
    private const string INVENTORY_KEY_BASE = "inventory_";
    
    [SerializeField]
    private UI_InventorySlot _prefab;
    [SerializeField]
    private Transform _poolParent;

    [SerializeField]
    private UI_InventoryIcon _iconPrefab = null;
    [SerializeField]
    private Transform _contentParent = null;

    [SerializeField]
    private int _inventorySize = 20;
    [SerializeField]
    private int _iconSize = 40;

    private SpawnFactory<UI_InventoryIcon> _iconFactory;
    private SpawnFactory<UI_InventorySlot> _factory;

    
    /// <summary>
    /// Hands out a pooled icon bound to the GUID but not placed in any slot.
    /// </summary>
    public UI_InventoryIcon HireIcon(NGuid id)
    {
        var icon = _iconFactory.HireItem();
        icon.SetData(id);
        return icon;
    }
    
    void Awake()
    {
        // Removing before adding keeps each handler attached only once; OnDestroy removes both.
        CampaignSessionManager.OnEnteringBuildSceneForCampaign -= OnCampaignChanged;
        CampaignSessionManager.OnEnteringBuildSceneForCampaign += OnCampaignChanged;
        
        LocalPlayer.OnRightsUpdated -= PullInventory;
        LocalPlayer.OnRightsUpdated += PullInventory;
        
        _factory = new SpawnFactory<UI_InventorySlot>(_prefab, _contentParent, 40, false, _poolParent);
        _iconFactory = new SpawnFactory<UI_InventoryIcon>(_iconPrefab, _contentParent, 40, false, _poolParent);

        // Slots are stacked by _iconSize, so with the defaults the 20 slots sit at y = 0, 40, …
        // 760.
        for (int i = 0; i < _inventorySize; i++)
        {
            UI_InventorySlot container = _factory.HireItem();
            container.transform.SetParent(_contentParent, false);
            container.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, i * _iconSize);
        }
    }

    private void OnDestroy()
    {
        CampaignSessionManager.OnEnteringBuildSceneForCampaign -= OnCampaignChanged;
        
        LocalPlayer.OnRightsUpdated -= PullInventory;
    }

    void Start()
    {
        var campaignGuid = CampaignSessionManager.Id;
        // With no campaign yet, loading waits for OnEnteringBuildSceneForCampaign.
        if (campaignGuid != default)
        {
            LoadData(campaignGuid);
            PullInventory();
        }
    }
    
    private void OnCampaignChanged(CampaignGuid campaignGuid)
    {
        LoadData(campaignGuid);
        PullInventory();
    }

    private void PullInventory()
    {
        // Only users who can GM pull the inventory, and only then does periodic saving start.
        if (LocalPlayer.Rights.CanGm == false)
        {
            return;
        }
        
        CampaignSessionManager.Instance.PullInventory(json =>
            {
                // Saving starts whether the pull succeeds or fails; on success the server data is
                // applied on top of whatever LoadData already placed.
                InvokeRepeating(nameof(SaveData), 5, 5);
                SetFromJson(json);
            },
            () =>
            {
                InvokeRepeating(nameof(SaveData), 5, 5);
            });
    }

    /// <summary>
    /// Keys are per user and per campaign, so each pair has its own local copy.
    /// </summary>
    private static string KeyForCampaign(CampaignGuid campaignGuid) => INVENTORY_KEY_BASE + BackendManager.TSUserID + campaignGuid;
    
    private float _syncTimer = -1;
    private string _syncData = "";
    public void Update()
    {
        // _syncTimer is a debounce. It counts down only while positive, and the push happens once,
        // on the frame it crosses 0, provided the user can still GM.
        if (_syncTimer > 0)
        {
            _syncTimer -= Time.deltaTime;
            if (LocalPlayer.Rights.CanGm && _syncTimer <= 0 && !string.IsNullOrEmpty(_syncData))
            {
                CampaignSessionManager.SyncInventory(_syncData);
            }
        }
    }
    
    [System.Serializable]
    public class InventoryPanelData
    {
        [System.Serializable]
        public class InventoryEntry
        {
            public string guid;
            public int location;
        }

        public List<InventoryEntry> entries = new List<InventoryEntry>();
    }
    
    public void SaveData()
    {
        CampaignGuid campaignGuid = CampaignSessionManager.Id;
        if (campaignGuid == default)
            return;

        // Only occupied slots are written, each with its index among the slots under
        // _contentParent.
        InventoryPanelData data = new InventoryPanelData();
        var slots = _contentParent.GetComponentsInChildren<UI_InventorySlot>();
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            if (slot.GetContent() != null)
            {
                data.entries.Add(new InventoryPanelData.InventoryEntry()
                {
                    guid = slot.GetContent()._boardAssetGuid.ToString(),
                    location = i,
                });
            }
        }

        var json = JsonUtility.ToJson(data);
        // A changed snapshot restarts the 5-second countdown, so repeated changes delay the server
        // push until the contents settle; PlayerPrefs is written on every call regardless.
        if (json != _syncData)
        {
            _syncData = json;
            _syncTimer = 5;
        }

        PlayerPrefs.SetString(KeyForCampaign(campaignGuid), json);
    }

    public void SetFromJson(string json)
    {
        InventoryPanelData data = JsonUtility.FromJson<InventoryPanelData>(json);
        var slots = _contentParent.GetComponentsInChildren<UI_InventorySlot>();

        for (int i = 0; i < data.entries.Count; i++)
        {
            var entry = data.entries[i];

            // Entries that point past the last slot or at an occupied slot are skipped, so content
            // already placed wins over the JSON; the occupancy check uses Unity's object-to-bool
            // test.
            if (entry.location >= slots.Length || slots[entry.location].GetContent())
                continue;

            var icon = _iconFactory.HireItem();
            if (NGuid.TryParse(entry.guid, out var nguid))
            {
                icon.SetData(nguid);
                slots[entry.location].PushContent(icon);
                icon.transform.SetParent(slots[entry.location].GetContainer(), false);
                icon.gameObject.SetActive(true);   
            }
            else
            {
                // An unparsable GUID is logged and its entry skipped.
                Debug.Log($"Couldn't pass '{entry.guid}' as an inventory id");
            }
        }
    }

    public void LoadData(CampaignGuid campaignGuid)
    {
        var key = KeyForCampaign(campaignGuid);

        // No saved key means there is nothing to restore.
        if (!PlayerPrefs.HasKey(key))
        {
            return;
        }

        var value = PlayerPrefs.GetString(key);
        SetFromJson(value);
    }
}

/*
 * Lists a portrait for each creature the local player owns. The list is rebuilt when enabled and
 * whenever the client list or creature ownership changes. Each rebuild returns every existing
 * portrait to the pool and hires fresh ones.
 */
using Bounce.Unmanaged;
using Bounce.Singletons;
using UnityEngine;

public class UIControlledCreatures : MonoBehaviour
{
    [SerializeField]
    private UI_InitativePortraitItem _prefab;
    [SerializeField]
    private Transform _holder;
    [SerializeField]
    private Transform _container;

    private SpawnFactory<UI_InitativePortraitItem> _factory;

    private void Awake()
    {
        _factory = new SpawnFactory<UI_InitativePortraitItem>(_prefab, _holder, 3, true);
    }

    // Start is called before the first frame update
    void Start()
    {
        // Removing before adding keeps the handlers from being added twice; both events share one
        // handler.
        BoardSessionManager.OnClientListChange -= OnClientListChanged;
        BoardSessionManager.OnClientListChange += OnClientListChanged;
        CreatureManager.CreatureOwnershipChanged -= OnClientListChanged;
        CreatureManager.CreatureOwnershipChanged += OnClientListChanged;
    }

    void OnClientListChanged()
    {
        UpdateList();
    }

    private void OnEnable()
    {
        UpdateList();
    }

    public void UpdateList()
    {
        // Rebuilds only at runtime while in a network room.
        if(Application.isPlaying && PhotonNetwork.inRoom)
        {
            // Each pass must take the first child out of _container for this loop to end, which
            // relies on ForceReturnToFactory reparenting it.
            while (_container.childCount > 0)
            {
                UI_InitativePortraitItem item = _container.GetChild(0).GetComponent<UI_InitativePortraitItem>();
                item.gameObject.SetActive(false);
                item.ForceReturnToFactory();
            }
            
            if (SimpleSingletonBehaviour<CreatureManager>.HasInstance)
            {
                var board = BoardSessionManager.Board;
                CreatureGuid[] guids;
                if (CreatureManager.TryGetPlayerOwnedCreatureIds(LocalPlayer.Id, out guids))
                {
                    int length = guids.Length;

                    for (int i = 0; i < length; i++)
                    {
                        CreatureGuid creatureGuid = guids[i];
                        
                        var newItem = _factory.HireItem();
                        newItem.transform.SetParent(_container, false);
                        newItem.Setup(creatureGuid);
                        // The prefab must also carry SwitchSelectCreature, which gets the same
                        // creature so the portrait can select it.
                        newItem.GetComponent<SwitchSelectCreature>().Setup(creatureGuid);

                        newItem.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                Debug.LogWarning("yup, it is possible to get where when PlayerController.Us is null");
            }
            
        }
    }
}

/*
 * Shows the dice waiting to be rolled, in one of two views that are never active together: a count
 * tray with one item per die resource, filled by UpdateTrayDice, or a formula view rebuilt from a
 * DiceRollDescriptor by SetDiceUrl. Spawn checks which view is active to pick what to roll: it
 * replays the stored descriptor, or it builds a one-group descriptor from the visible tray items.
 * A roll needs a left-button press recorded by ButtonDown or GMButtonDown, then a call to
 * SpawnDice or SpawnGMDice before ButtonUp clears the flags. After each change CheckVisibility
 * tweens the panel backwards while either view has active children, and forwards once both are
 * empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Bounce.Singletons;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDiceTray : MonoBehaviour
{
    [SerializeField] private UIDiceTrayItem _prefab = null;
    [SerializeField] private RectTransformTweener _tweener = null;
    [SerializeField] private GameObject _gmSpawnTray = null;
    [SerializeField] private RectTransform _gmSpawnPool = null;
    [SerializeField] private RectTransform _diceTrayTransform = null;
    [SerializeField] private RectTransform _diceUrlTrayTransform = null;
    
    /// <summary>
    /// Hires the count tray entries under _diceTrayTransform; the three pools below all hire into
    /// _diceUrlTrayTransform.
    /// </summary>
    private SpawnFactory<UIDiceTrayItem> _factory;
    [SerializeField] private FactoryItemBehaviour _operatorPrefab = null;
    [SerializeField] private UIDiceUrlItem _uiDiceScorePrefab = null;
    [SerializeField] private UIDiceTotalItem _totalTextPrefab = null;
    [SerializeField] private Transform _operatorFactoryPool = null;
    [SerializeField] private Transform _scoreFactoryPool = null;
    [SerializeField] private Transform _totalTextFactoryPool = null;
    
    private SpawnFactory<FactoryItemBehaviour> _operatorFactory;
    private SpawnFactory<UIDiceUrlItem> _scoreFactory;
    private SpawnFactory<UIDiceTotalItem> _totalTextFactory;

    
    private bool _buttonHeld = false;
    private bool _gmButtonHeld = false;

    /// <summary>
    /// -1 means no roll exists yet for the tray contents, so Spawn creates one; UpdateTrayDice
    /// overwrites it with the id passed in by its caller.
    /// </summary>
    private int _diceRollId = -1;
    /// <summary>
    /// Set by SetDiceUrl and replayed by Spawn whenever the formula view is active.
    /// </summary>
    private DiceRollDescriptor _lastRollDescriptor = default;
    
    /// <summary>
    /// Keyed by die resource path, so each resource has at most one tray item; entries whose count
    /// drops to zero stay in the map but are hidden.
    /// </summary>
    readonly DiceGroupDictionaryList _trayItemsDictionary = new DiceGroupDictionaryList();

    private void Awake()
    {
        _factory = new SpawnFactory<UIDiceTrayItem>(_prefab, _diceTrayTransform, 10, true, _gmSpawnPool);
        _operatorFactory = new SpawnFactory<FactoryItemBehaviour>(_operatorPrefab, _diceUrlTrayTransform, 10, true, _operatorFactoryPool);
        _scoreFactory = new SpawnFactory<UIDiceUrlItem>(_uiDiceScorePrefab, _diceUrlTrayTransform, 10, true, _scoreFactoryPool);
        _totalTextFactory = new SpawnFactory<UIDiceTotalItem>(_totalTextPrefab, _diceUrlTrayTransform, 10, true, _totalTextFactoryPool);

        // Removing before adding keeps a single handler registered even if this runs more than
        // once.
        LocalClient.OnIsGmStatusChange -= Instance_OnGMStatusChange;
        LocalClient.OnIsGmStatusChange += Instance_OnGMStatusChange;
    }

    private void OnEnable()
    {
        // Brings the GM spawn tray in line with the current mode each time the tray is shown.
        Instance_OnGMStatusChange(LocalClient.IsInGmMode);
    }

    private void Instance_OnGMStatusChange(bool isInGmMode)
    {
        _gmSpawnTray.SetActive(isInGmMode);
    }

    private void OnDestroy()
    {
        LocalClient.OnIsGmStatusChange -= Instance_OnGMStatusChange;
    }

    public void SetDiceUrl(DiceRollDescriptor rollDescriptor)
    {
        // Clearing the count tray, the buttons and the old formula pieces first means the new
        // formula replaces everything rather than being appended.
        DiceManager.ClearDiceButtons();
        ClearDiceTray();
        ClearDiceUrlTray();
        
        _diceTrayTransform.gameObject.SetActive(false);
        _diceUrlTrayTransform.gameObject.SetActive(true);

        // The loop ends only because returning an item moves it out of this transform; otherwise
        // child 0 would never change.
        while (_diceUrlTrayTransform.transform.childCount > 0)
        {
            _diceUrlTrayTransform.transform.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
        }

        var groups = rollDescriptor.Groups;
        for (var i = 0; i < groups.Length; i++)
        {
            // Groups are joined by ":" pieces, so two groups give the pieces of group 0, then ":",
            // then the pieces of group 1.
            if (i != 0)
            {
                var operatorItem = _operatorFactory.HireItem(true);
                operatorItem.GetComponent<TMPro.TextMeshProUGUI>().text = ":";
                operatorItem.transform.SetAsLastSibling();
            }
            
            SetDiceUrlGroup(groups[i]);
        }
        
        _lastRollDescriptor = rollDescriptor;
        
        // No bounce is requested here, so a formula that is already showing stays still.
        CheckVisibility(false);
    }

    /// <summary>
    /// Appends the pieces of one group as siblings in reading order. Each die gets a sign unless it
    /// is the first die and adds, then an icon with its count, then a sign and a number if it has a
    /// modifier. For [add 2 d6 with modifier 3, subtract 1 d4] the pieces read 2 d6, "+", "3", "-",
    /// 1 d4. A first die that subtracts still gets a leading "-", and any operator other than Add
    /// or Subtract throws.
    /// </summary>
    void SetDiceUrlGroup(DiceGroupDescriptor groupDescriptor)
    {
        var operatorCount = 0;
        var dice = groupDescriptor.Dice;
        for (var i = 0; i < dice.Length; i++)
        {
            var die = dice[i];
            var op = die.DiceOperator;
            if (!(i == 0 && op == DiceManager.DiceOperator.Add))
            {
                operatorCount++;
                var operatorItem = _operatorFactory.HireItem(true);
                operatorItem.transform.SetAsLastSibling();
                switch (op)
                {
                    case DiceManager.DiceOperator.Add:
                        operatorItem.GetComponent<TMPro.TextMeshProUGUI>().text = "+"; break;
                    case DiceManager.DiceOperator.Subtract:
                        operatorItem.GetComponent<TMPro.TextMeshProUGUI>().text = "-"; break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            var uiDice = _scoreFactory.HireItem(true);
            // The die asset is loaded by its resource path to get the icon and name; the name is
            // shown lowercased.
            var resourcDie = Resources.Load<Die>(die.Resource);
            uiDice.SetContent(resourcDie.DiceIcon, resourcDie.DieName.ToLower(), die.Count);
            uiDice.transform.SetAsLastSibling();
            operatorCount++;
            
            if (die.Modifier != 0)
            {
                var operatorItem = _operatorFactory.HireItem(true);
                operatorItem.transform.SetAsLastSibling();
                // The sign and the magnitude are separate pieces, so a modifier of -3 renders as
                // "-" followed by "3".
                operatorItem.GetComponent<TMPro.TextMeshProUGUI>().text = die.Modifier < 0 ? "-" : "+";
                operatorCount++;
                var total = _totalTextFactory.HireItem(true);
                total.transform.SetAsLastSibling();
                total.GetComponent<TMPro.TextMeshProUGUI>().text = Mathf.Abs(die.Modifier).ToString();
                operatorCount++;
            }
        }
    }

    void ClearDiceTray()
    {
        // Setting the count to zero hides each item through SetDiceItemValues before the map
        // forgets it.
        var keys = _trayItemsDictionary.Keys;
        for (var i = 0; i < keys.Count; i++)
        {
            var key = keys[i];
            _trayItemsDictionary[key].SetDiceItemValues(key, 0);
        }

        _trayItemsDictionary.Clear();
    }

    void ClearDiceUrlTray()
    {
        while (_diceUrlTrayTransform.childCount != 0)
        {
            _diceUrlTrayTransform.GetChild(0).GetComponent<FactoryItemBehaviour>().ForceReturnToFactory();
        }
    }
    
    [Serializable]
    class DiceGroupDictionaryList : DictionaryList<string, UIDiceTrayItem>{}

    /// <summary>
    /// Switches to the count tray, so any formula is discarded, then sets the count for one
    /// resource; the first call for a resource hires a new item.
    /// </summary>
    public void UpdateTrayDice(string resource, int numberOfDice, int diceRollId)
    {
        _diceTrayTransform.gameObject.SetActive(true);
        _diceUrlTrayTransform.gameObject.SetActive(false);
        ClearDiceUrlTray();
        
        _diceRollId = diceRollId;
        if (!_trayItemsDictionary.ContainsKey(resource))
        {
            var element = _factory.HireItem(); 
            _trayItemsDictionary.Add(resource, element);
            element.transform.localPosition = Vector3.zero;
        }

        var currentValue = _trayItemsDictionary[resource].GetDiceNumber();
            
        _trayItemsDictionary[resource].SetDiceItemValues(resource, numberOfDice);
        // The panel bounces only when the count went up, for example 2 to 3 dice, and not when it
        // went from 3 to 1.
        CheckVisibility(currentValue < _trayItemsDictionary[resource].GetDiceNumber());

        //Make sure the tray size is recomputed, otherwise spawning may go wrong
        LayoutRebuilder.MarkLayoutForRebuild(_diceTrayTransform);
    }

    /// <summary>
    /// While either view shows something, a forward tween is turned back; if a bounce is asked for
    /// instead, the backward tween is issued again with its timer set to 0.5. When both views are
    /// empty, a forward tween starts unless one is already running.
    /// </summary>
    void CheckVisibility(bool bounce)
    {
        if (HasActiveChildren())//active dice
        {
            if (_tweener.IsTweeningForward)
            {
                _tweener.TweenBackwards();
            }
            else if (bounce)
            {
                _tweener.TweenBackwards();
                _tweener.SetTimer(0.5f);
            }

        }
        else
        {
            if (!_tweener.IsTweeningForward)
            {
                _tweener.TweenForward();
            }
        }
    }

    /// <summary>
    /// Checks activeSelf, so zero-count tray items and spawned items, which deactivate themselves,
    /// do not count as content.
    /// </summary>
    bool HasActiveChildren()
    {
        for (var i = 0; i < _diceTrayTransform.childCount; i++)
        {
            if (_diceTrayTransform.GetChild(i).gameObject.activeSelf)
            {
                return true;
            }
        }
        
        for (var i = 0; i < _diceUrlTrayTransform.childCount; i++)
        {
            if (_diceUrlTrayTransform.GetChild(i).gameObject.activeSelf)
            {
                return true;
            }
        }
        
        return false;
    }
    

    /// <summary>
    /// Acts only if ButtonDown saw the left button go down on its frame; Spawn clears the flag, so
    /// one press gives one roll.
    /// </summary>
    public void SpawnDice()
    {
        if (_buttonHeld)
        {
            StartCoroutine(Spawn(false));
        }
    }
    public void SpawnGMDice()
    {
        if (_gmButtonHeld)
        {
            StartCoroutine(Spawn(true));
        }
    }
    /// <summary>
    /// Nothing happens, and the held flags stay set, while Photon is not connected.
    /// </summary>
    IEnumerator Spawn(bool isGmRoll)
    {
        if (PhotonNetwork.connected)
        {
            // Which view is active at the moment of the roll decides its source.
            var isUrl = _diceUrlTrayTransform.gameObject.activeSelf;

            _buttonHeld = false;
            _gmButtonHeld = false;
        
            if (isUrl)
            {
                var rollDescriptor = _lastRollDescriptor;
                // A new roll is created on every formula spawn, and the board dice tool is pointed
                // at it before any die exists.
                _diceRollId = DiceManager.CreateLocalRoll(rollDescriptor, isGmRoll);

                SingletonBehaviour<BoardToolManager>.Instance.GetTool<DiceBoardTool>().SetRoll(_diceRollId);
                SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DiceBoardTool>(BoardToolManager.Type.Normal);

                var spawnPosition = CameraController.Instance.transform.position + Vector3.up;
                
                // Every die is spawned Count times at one unit above the camera, tagged with its
                // group index g so dice can be told apart by group.
                for (byte g = 0; g < rollDescriptor.Groups.Length; g++)
                {
                    var group = rollDescriptor.Groups[g];
                    
                    for (int i = 0; i < group.Dice.Length; i++)
                    {
                        var die = group.Dice[i];
                        for (int j = 0; j < die.Count; j++)
                        {
                            Die.Spawn(die.Resource, spawnPosition, Quaternion.identity, _diceRollId, g, isGmRoll);
                        }
                    }
                }
                
            }
            else
            {
                // A tray roll is created only when no id is set: every active item becomes an
                // adding die with modifier 0 in one unnamed group.
                if (_diceRollId == -1)
                {
                    var tempDiceList = new List<DiceDescriptor>(_diceTrayTransform.childCount);

                    for (int i = 0; i < _diceTrayTransform.childCount; i++)
                    {
                        if (_diceTrayTransform.GetChild(i).gameObject.activeSelf)
                        {
                            var item = _diceTrayTransform.GetChild(i).GetComponent<UIDiceTrayItem>();
                            tempDiceList.Add(new DiceDescriptor(item.Resource, item.Count, 0, DiceManager.DiceOperator.Add));
                        }
                    }

                    var group = new DiceGroupDescriptor(null, tempDiceList.ToArray());
                    var descriptor = new DiceRollDescriptor(new DiceGroupDescriptor[] { group });

                    _diceRollId = DiceManager.CreateLocalRoll(descriptor, isGmRoll);
                }
                
                SingletonBehaviour<BoardToolManager>.Instance.GetTool<DiceBoardTool>().SetRoll(_diceRollId);
                SingletonBehaviour<BoardToolManager>.Instance.SwitchToTool<DiceBoardTool>(BoardToolManager.Type.Normal);
            
                // Each active item spawns its dice and hides itself, and the loop waits one frame
                // between items; hiding does not change childCount, so the indices stay valid.
                for (int i = 0; i < _diceTrayTransform.childCount; i++)
                {
                    if (_diceTrayTransform.GetChild(i).gameObject.activeSelf)
                    {
                        _diceTrayTransform.GetChild(i).GetComponent<UIDiceTrayItem>().Spawn(_diceRollId, isGmRoll);
                        yield return null;
                    }
                }
            }

            ClearDiceUrlTray();
            DiceManager.ClearDiceButtons();
            // By now the spawned tray items are inactive, so the panel can tween forward.
            CheckVisibility(false);
        }
    }

    

    public void ButtonDown()
    {
        // GetMouseButtonDown is true only on the frame the left button went down, so a press with
        // another button leaves the flag false.
        _buttonHeld = Input.GetMouseButtonDown(0);
    }
    public void GMButtonDown()
    {
        _gmButtonHeld = Input.GetMouseButtonDown(0);
    }

    public void ButtonUp()
    {
        _buttonHeld = false;
        _gmButtonHeld = false;
    }
}

/// <summary>
/// One count tray entry: it shows a die icon and count, and it spawns that many dice when rolled.
/// </summary>
public class UIDiceTrayItem : FactoryItemBehaviour
{
    [SerializeField] private RawImage _icon = null;
    [SerializeField] private TMPro.TextMeshProUGUI _TXTnumber = null;
    
    public string Resource { get; private set; }

    public int Count { get; private set; }

    /// <summary>
    /// Loads the die asset to get its icon and stores the count; a count of zero leaves the item
    /// inactive, which is how the tray hides empty resources.
    /// </summary>
    public void SetDiceItemValues(string resource, int number)
    {
        var dice = Resources.Load<Die>(resource);
        Resource = resource;
        _icon.texture = dice.DiceIcon;
        _icon.SetAllDirty();
        _TXTnumber.text = number.ToString();
        Count = number;

        gameObject.SetActive(true);
        
        if (number == 0)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Spawns Count dice at one unit above the camera under the given roll id, then hides the item;
    /// Count itself is left unchanged.
    /// </summary>
    public void Spawn(int rollId, bool gmOnlyDie)
    {
        byte dieIndex = 0;
        for (var i = 0; i < Count; i++)
        {
            var spawnPosition = CameraController.Instance.transform.position + Vector3.up;
            Die.Spawn(Resource, spawnPosition, Quaternion.identity, rollId, dieIndex, gmOnlyDie);
        }
        
        gameObject.SetActive(false);
    }

    public int GetDiceNumber()
    {
        return Count;
    }
}

/*
 * Maintains a help bar that shows input hints for the current context. Callers place
 * HelpCollections into a static ten-slot priority array, and whenever a slot changes, the occupied
 * slot with the highest index is rendered from pooled factory items: key icons, mouse icons, plus,
 * or and space glyphs, and text labels, all laid out by a UI_List. Opening and closing tween the
 * bar's height and report it through a float event. The open state is stored in PlayerPrefs, so
 * the bar opens on start unless the user last closed it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.Unmanaged;
using TMPro;
using Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class UI_HelpBar : MonoBehaviour
{
    [Serializable]
    private class DList : DictionaryList<string, Sprite> { }

    [Serializable]
    public class FloatEvent : UnityEvent<float> { }

    /// <summary>
    /// Index order is priority order: FindHighestPriority returns the last non-null entry, so
    /// higher indices win.
    /// </summary>
    private static readonly HelpCollection[] _helpPriorityArray = new HelpCollection[10];

    /// <summary>
    /// Named slots: a tool's hover help goes above the tool's own help in slot 0.
    /// </summary>
    public static class Priority
    {
        public const int Tool = 1;
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; while it is null the static methods skip rendering,
    /// and DisplayHelpCollection also skips storing the collection.
    /// </summary>
    private static UI_HelpBar _instance;

    /// <summary>
    /// PlayerPrefs key that Open sets to 1 and Close sets to 0; Start opens the bar only when its
    /// value is 1.
    /// </summary>
    private const string _HELP_HAS_BEEN_CLOSED = "HelpHasBeenClosedOnce";

    [SerializeField] private UI_List list;
    [SerializeField] private DList iconList;
    [SerializeField] private FloatEvent OnHeightChange;
    [SerializeField] private Canvas canvas;

    [Header("Parts")]
    [SerializeField] private Transform poolParent;
    [SerializeField] private Transform factoryParent;
    [SerializeField] private Sprite plusSprite;

    [SerializeField] private Sprite orSprite;

    [Header("Prefabs")]
    [SerializeField] private UI_InputKeyIcon keyIconPrefab;
    [SerializeField] private IconFactoryItemBehaviour mouseIconsPrefab;
    [SerializeField] private IconFactoryItemBehaviour plusIconPrefab;
    [SerializeField] private TextFactoryItemBehaviour textPrefab;

    private SpawnFactory<UI_InputKeyIcon> _keyIconFactory;
    private SpawnFactory<IconFactoryItemBehaviour> _mouseIconsFactory;
    private SpawnFactory<IconFactoryItemBehaviour> _iconKeysFactory;
    private SpawnFactory<TextFactoryItemBehaviour> _textFactory;

    private bool _isOpen;
    private Tween _teener;


    /// <summary>
    /// The last collection passed to Display, compared by reference so that the same collection is
    /// not rendered again.
    /// </summary>
    private HelpCollection _currentDisplayed;

    public static void DisplayHelpCollection(HelpCollection collection, int prioritySlot = 0)
    {
        // Out-of-range slots are clamped rather than rejected, e.g. 15 lands in slot 9 and -1 in
        // slot 0.
        prioritySlot = WithinPriorityRange(prioritySlot);

        if (_instance != null)
        {
            // The collection is stored only while an instance exists, so one set before Awake is
            // not remembered.
            _helpPriorityArray[prioritySlot] = collection;
            _instance.Display(FindHighestPriority());
        }
    }

    private static int WithinPriorityRange(int prioritySlot) => Mathf.Clamp(prioritySlot, 0, _helpPriorityArray.Length - 1);

    private static HelpCollection FindHighestPriority()
    {
        HelpCollection ret = null;

        // Scans all ten slots without breaking, so the last non-null slot wins; when every slot is
        // empty it returns null, which Display treats as clearing the bar.
        for (int i = 0; i < _helpPriorityArray.Length; i++)
        {
            if (_helpPriorityArray[i] is not null)
                ret = _helpPriorityArray[i];
        }

        return ret;
    }

    public static void ClearHelpCollection(HelpCollection collection)
    {
        // Only the first slot holding this collection is emptied; a collection placed in two slots
        // stays visible through the other.
        if (_helpPriorityArray.Contains(collection))
        {
            _helpPriorityArray[_helpPriorityArray.IndexOf(collection)] = null;
            DisplayHighestPriority();
        }
    }

    public static void ClearPrioritySlot(int prioritySlot = 0)
    {
        prioritySlot = WithinPriorityRange(prioritySlot);

        _helpPriorityArray[prioritySlot] = null;
        DisplayHighestPriority();
    }

    public static void ClearAll()
    {
        for (int i = 0; i < _helpPriorityArray.Length; i++)
            _helpPriorityArray[i] = null;

        DisplayHighestPriority();
    }

    private static void DisplayHighestPriority()
    {
        if (_instance != null)
            _instance.Display(FindHighestPriority());
    }

    public void Close()
    {
        // Any running tween is destroyed first so two height animations never drive OnHeightChange
        // at once.
        _teener?.Destroy();
        // Animates from the rect's current height down to 0 over 0.2 seconds; the RectTransform
        // itself is not resized here, and only listeners of OnHeightChange receive the values.
        _teener = Tween.to(GetComponent<RectTransform>().GetHeight(), 0f, .2f, Tween.EaseType.easeInOutQuad, (x) => OnHeightChange?.Invoke((float)x.Value));
        _isOpen = false;
        PlayerPrefs.SetInt(_HELP_HAS_BEEN_CLOSED, 0);
    }

    public void Open()
    {
        _teener?.Destroy();
        // Opening tweens from 0 up to the rect's height, so the rect's height serves as the fully
        // open size.
        _teener = Tween.to(0f, GetComponent<RectTransform>().GetHeight(), .2f, Tween.EaseType.easeInOutQuad, (x) => OnHeightChange?.Invoke((float)x.Value));
        _isOpen = true;
        PlayerPrefs.SetInt(_HELP_HAS_BEEN_CLOSED, 1);
    }

    public void Toggle()
    {
        if (_isOpen)
            Close();
        else
            Open();
    }

    private void Awake()
    {
        // The pools are created before _instance is set, so any Display reached through the
        // instance already has its factories.
        _keyIconFactory = new SpawnFactory<UI_InputKeyIcon>(keyIconPrefab, factoryParent, 10, poolParent: poolParent);
        _mouseIconsFactory = new SpawnFactory<IconFactoryItemBehaviour>(mouseIconsPrefab, factoryParent, 10, poolParent: poolParent);
        _iconKeysFactory = new SpawnFactory<IconFactoryItemBehaviour>(plusIconPrefab, factoryParent, 5, poolParent: poolParent);
        _textFactory = new SpawnFactory<TextFactoryItemBehaviour>(textPrefab, factoryParent, 5, poolParent: poolParent);

        _instance = this;
    }

    /// <summary>
    /// Runs as a coroutine. After three seconds a missing pref is set to 1 so the bar opens on a
    /// first run, then the bar opens if the pref is 1, and finally HelpBarCollection.Create is
    /// called.
    /// </summary>
    private IEnumerator Start()
    {
        //Start of auto help on first time open
        yield return new WaitForSeconds(3);

        if (!PlayerPrefs.HasKey(_HELP_HAS_BEEN_CLOSED))
            PlayerPrefs.SetInt(_HELP_HAS_BEEN_CLOSED, 1);

        if (PlayerPrefs.GetInt(_HELP_HAS_BEEN_CLOSED) == 1)
            Open();

        HelpBarCollection.Create();
    }

    public void Display(HelpCollection collection)
    {
        // Passing the same collection again does nothing, even if its Actions list changed in the
        // meantime.
        if (_currentDisplayed == collection)
            return;

        // Recorded before the null check, so after a null clear any non-null collection renders
        // again.
        _currentDisplayed = collection;

        Clear();

        if (collection == null)
        {
            return;
        }

        // Each HelpAction renders its inputs in order, then its name as text, then an image-less
        // glyph that acts as a separator.
        for (int i = 0; i < collection.Actions.Count; i++)
        {
            HelpAction helper = collection.Actions[i];

            for (int j = 0; j < helper.Actions.Length; j++)
            {
                HelpAction.Action actions = helper.Actions[j];

                if (actions.InputAction is not null)
                {
                    // Uses the display string of binding 0; if iconList has a sprite under that
                    // string a mouse-style icon is shown, otherwise a key icon prints the string.
                    string name = actions.InputAction.GetBindingDisplayString(0, InputBinding.DisplayStringOptions.DontIncludeInteractions);
                    if (iconList.ContainsKey(name))
                    {
                        IconFactoryItemBehaviour newMouseIcon = _mouseIconsFactory.HireItem();
                        newMouseIcon.SetImage(iconList[name]);
                        newMouseIcon.gameObject.SetActive(true);
                    }
                    else
                    {
                        UI_InputKeyIcon newKeyIcon = _keyIconFactory.HireItem();
                        newKeyIcon.SetInputName(name);
                        newKeyIcon.gameObject.SetActive(true);
                    }
                }
                else if (!string.IsNullOrEmpty(actions.ActionName) && iconList.ContainsKey(actions.ActionName))
                {
                    IconFactoryItemBehaviour newMouseIcon = _mouseIconsFactory.HireItem();
                    newMouseIcon.SetImage(iconList[actions.ActionName]);
                    newMouseIcon.gameObject.SetActive(true);
                }

                // The glyph flags are independent, so one action can emit a plus, an or and a
                // space, in that order.
                if (actions.PlusSign)
                {
                    IconFactoryItemBehaviour newPlus = _iconKeysFactory.HireItem();
                    newPlus.SetImage(plusSprite);
                    newPlus.gameObject.SetActive(true);
                }

                if (actions.Or)
                {
                    IconFactoryItemBehaviour newOr = _iconKeysFactory.HireItem();
                    newOr.SetImage(orSprite);
                    newOr.gameObject.SetActive(true);
                }

                if (actions.Space)
                {
                    IconFactoryItemBehaviour newSpace = _iconKeysFactory.HireItem();
                    // A space is a glyph item with its image turned off, which leaves a blank gap.
                    newSpace.ActivateImage(false);
                    newSpace.gameObject.SetActive(true);
                }
            }

            // The text item is hired with true and is not activated explicitly, unlike the icon
            // items.
            TextFactoryItemBehaviour txt = _textFactory.HireItem(true);
            txt.SetText(helper.Name);

            IconFactoryItemBehaviour seperator = _iconKeysFactory.HireItem();
            seperator.ActivateImage(false);
            seperator.gameObject.SetActive(true);
        }

        // Forces the canvas to update so text sizes are current before the list arranges its
        // children.
        Canvas.ForceUpdateCanvases();
        list.Arrange();
    }

    /// <summary>
    /// An ordered list of HelpActions; because Display compares by reference, additions after
    /// display are not drawn until a different collection has been displayed in between.
    /// </summary>
    public class HelpCollection
    {
        private readonly List<HelpAction> _actions = new List<HelpAction>();
        public List<HelpAction> Actions => _actions;


        public void Add(HelpAction helpAction)
        {
            _actions.Add(helpAction);
        }
    }

    public class HelpAction
    {
        /// <summary>
        /// One input element, either an InputAction or a name looked up in iconList, followed by
        /// the glyphs its flags request.
        /// </summary>
        public class Action
        {
            public string ActionName { get; } = "";
            public InputAction InputAction { get; }
            public bool PlusSign { get; }
            public bool Or { get; }
            public bool Space { get; }

            public Action(InputAction input, bool plusSign = false, bool space = false, bool or = false)
            {
                InputAction = input;
                PlusSign = plusSign;
                Space = space;
                Or = or;
            }

            public Action(string actionName, bool plusSign = false, bool space = false, bool or = false)
            {
                ActionName = actionName;
                InputAction = null;
                PlusSign = plusSign;
                Space = space;
                Or = or;
            }
        }

        private Action[] _actions;
        public Action[] Actions => _actions;
        public string Name { get; }

        public HelpAction(string name, params Action[] actions)
        {
            Name = name;
            _actions = actions;
        }
    }

    public void Clear()
    {
        // The i--, i++ step leaves i at 0, so each pass takes the current first child; the loop
        // ends only once returned items have left factoryParent and childCount reaches 0.
        for (int i = 0; i < factoryParent.childCount; i--, i++)
        {
            FactoryItemBehaviour behaviour = factoryParent.GetChild(i).GetComponent<FactoryItemBehaviour>();
            behaviour?.ForceReturnToFactory();
        }

        Arrange();
    }

    public void Arrange()
    {
        list.Arrange();
    }

    public void Update()
    {
        // F1 is read through the legacy Input class, not the Input System whose bindings the help
        // entries display.
        if (Input.GetKeyUp(KeyCode.F1))
        {
            Toggle();
        }
    }

    public void OnDestroy()
    {
        // Clearing the static reference makes later static calls stop rendering instead of
        // touching a destroyed object.
        _instance = null;
    }
}

/*
 * Drives a side panel that widens to show one content page at a time, with a row of buttons built
 * from the pages in _contentContainer. A three-state machine (Closed, Open, Switching) owns all
 * animation. Selection calls go to the current state, which shows pages through ShowPanel and
 * changes state, while Update ticks the state each frame to tween the content rect's width or
 * slide the page sideways. Buttons are matched to pages by sibling index, so UpdatePanelButtons
 * rebuilds them on Start and whenever the local client's GM status changes.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public class UI_BorderContainer : MonoBehaviour, IHandleGUIDisplay
{
    /// <summary>
    /// Holds one state per State value; every SelectPanel request and each frame's Update is routed
    /// to whichever state is current.
    /// </summary>
    private SimpleStateMachine<BaseState, State> _states = new SimpleStateMachine<BaseState, State>();

    /// <summary>
    /// Concrete subclasses of the generic UnityEvent, so the events can be serialised and wired in
    /// the Inspector.
    /// </summary>
    [Serializable]
    public class TweenUpdate : UnityEvent<float>
    {
    }

    [Serializable]
    public class TweenSwitch : UnityEvent<bool>
    {
    }

    /// <summary>
    /// Receives the transition amount whenever it changes, computed by the Open and Closed states
    /// and capped by _transitionInput.
    /// </summary>
    [SerializeField]
    private TweenUpdate OnTransitionUpdate;

    /// <summary>
    /// Raised with true when the Open state begins and with false when the Closed state begins.
    /// </summary>
    [SerializeField]
    private TweenSwitch OnExpandedChange;

    /// <summary>
    /// Shared easing curve: it drives the width tweens in Open and Closed and the page slide in
    /// Switching, each sampled with that state's own _time.
    /// </summary>
    [Header("Animation")]
    [SerializeField]
    private AnimationCurve _transitionCurve;

    [Header("Content")]
    [SerializeField]
    private Transform _contentContainer;

    [SerializeField]
    private RectTransform _contentMover;


    [Header("Buttons")]

    [SerializeField]
    private UI_SelectGroup _buttonContainer;

    [SerializeField]
    private UI_BorderContainerButton _buttonPrefab;

    [SerializeField]
    private Transform _buttonPool;

    /// <summary>
    /// When set, pages slide 50 units to the left instead of to the right while switching.
    /// </summary>
    [SerializeField]
    private bool _flipAnim;

    /// <summary>
    /// Alias of _contentMover; the states resize this rect.
    /// </summary>
    private RectTransform _contentRect;

    private UIContainerContent _currentContent;
    private SpawnFactory<UI_BorderContainerButton> _buttonFactory;

    private float widthTarget;
    /// <summary>
    /// Upper bound applied with Mathf.Min to every value sent through OnTransitionUpdate, set from
    /// outside through SetTransitionInput.
    /// </summary>
    private float _transitionInput;

    private enum State
    {
        Open,
        Close,
        Switching,
    }


    private void Awake()
    {
        // Must be assigned before the states are built, because the ClosedState constructor
        // already writes to _contentRect.
        _contentRect = _contentMover;

        _states.AddState(State.Close, new ClosedState(this));
        _states.AddState(State.Open, new OpenState(this));
        _states.AddState(State.Switching, new SwitchingState(this));
        // Closed is the initial state, so the first selection goes through
        // ClosedState.SelectPanel.
        _states.SwitchState(State.Close);

        _buttonFactory = new SpawnFactory<UI_BorderContainerButton>(_buttonPrefab, _buttonPool, 6, false);
    }

    private void Start()
    {
        UpdatePanelButtons();
        // Removing before adding ensures the handler is never attached twice.
        LocalClient.OnIsGmStatusChange -= Instance_OnGMStatusChange;
        LocalClient.OnIsGmStatusChange += Instance_OnGMStatusChange;
    }

    private void Instance_OnGMStatusChange(bool obj)
    {
        UpdatePanelButtons();
    }

    /// <summary>
    /// Called with the clicked button. The button's sibling index is used as the page's index in
    /// _contentContainer, which holds only while buttons and shown pages keep the same order (see
    /// UpdatePanelButtons). A null argument clears the button selection and closes; an index past
    /// the last page closes without touching the buttons.
    /// </summary>
    public void SelectPanel(GameObject buttonGameObject)
    {
        if (buttonGameObject != null)
        {
            int childCount = _contentContainer.childCount;

            int newIndex = buttonGameObject.transform.GetSiblingIndex();

            if (newIndex < childCount)
            {
                _buttonContainer.SelectIndex(newIndex, false);
                _states.GetState().SelectPanel(_contentContainer.GetChild(newIndex).GetComponent<UIContainerContent>());
                return;
            }
        }
        else
        {
            _buttonContainer.Deselect();
        }

        _states.GetState().SelectPanel(null);
    }

    /// <summary>
    /// Selects by page index and mirrors the choice on the button group; an index at or past
    /// childCount asks the state to close instead. Unlike the GameObject overload, the state is
    /// told before the buttons are updated.
    /// </summary>
    public void SelectPanel(int index)
    {
        if (index < _contentContainer.childCount)
        {
            _states.GetState().SelectPanel(_contentContainer.GetChild(index).GetComponent<UIContainerContent>());
            _buttonContainer.SelectIndex(index, false);
            return;
        }

        _states.GetState().SelectPanel(null);
    }

    /// <summary>
    /// Checks only the direct children of _contentContainer, comparing GameObjects.
    /// </summary>
    public bool CheckIfHasPanel(UIContainerContent panel)
    {
        for (int i = 0; i < _contentContainer.childCount; i++)
        {
            if (_contentContainer.GetChild(i).gameObject == panel.gameObject)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called by the states rather than by outside callers. It closes the current page, then
    /// activates only the requested child and deactivates the rest. Open runs only when the page
    /// actually changes and is non-null, so ShowPanel(null) just closes and hides everything.
    /// </summary>
    private void ShowPanel(UIContainerContent panel)
    {
        if (_currentContent != null)
        {
            _currentContent.Close();
        }

        bool newPanelNeedOpen = false;
        if (_currentContent != panel && panel != null)
        {
            newPanelNeedOpen = true;
        }

        _currentContent = panel;

        // Hide other panel
        for (int i = 0; i < _contentContainer.childCount; i++)
        {
            GameObject go = _contentContainer.GetChild(i).gameObject;
            if (panel == null || go != panel.gameObject)
            {
                go.SetActive(false);
            }
            else
            {
                go.SetActive(true);
            }

        }

        if (newPanelNeedOpen)
        {
            _currentContent.Open();
        }
    }

    /// <summary>
    /// Clears the selection first, which closes any open page before its button is returned. Each
    /// page that gets a button keeps its relative place, and every page left without one is moved
    /// to the end of _contentContainer, so the first N children line up with the N buttons in
    /// order. For example, pages A, B, C with B hidden end up as A, C, B, with buttons for A and C
    /// at indices 0 and 1.
    /// </summary>
    private void UpdatePanelButtons()
    {
        SelectPanel(null);
        _buttonContainer.gameObject.SetActive(false);

        UI_BorderContainerButton[] buttons = _buttonContainer.GetComponentsInChildren<UI_BorderContainerButton>(true);

        foreach (var button in buttons)
        {
            button.ForceReturnToFactory();
        }

        var panels = _contentContainer.GetComponentsInChildren<UIContainerContent>(true);

        foreach (var item in panels)
        {
            // Pages not allowed outside boards get no button while a board session exists and is
            // in its Inactive state.
            if (item.AllowedOutsideOfBoards is false
                && BoardSessionManager.HasInstance
                && BoardSessionManager.Instance.CurrentStateIs<BoardSessionManager.Inactive>())
            {
                item.transform.SetAsLastSibling();
                continue; //dirty way to avoid spawning something in settings
            }
            // GM mode shows pages flagged GMVisable, and otherwise pages flagged PlayerVisable;
            // any other page falls through and is moved last.
            if (LocalClient.IsInGmMode && item.GMVisable)
            {
                var button = _buttonFactory.HireItem();
                button.transform.localPosition = Vector3.zero;
                button.SetIcon(item.Icon);
                button.SetMouseText(item.PanelName);

                // SetParent appends the button as the last child, which keeps button order equal
                // to the order in which pages are visited.
                button.transform.SetParent(_buttonContainer.transform, false);
                button.gameObject.SetActive(true);
                continue;
            }
            else if (LocalClient.IsInGmMode == false && item.PlayerVisable)
            {
                var button = _buttonFactory.HireItem();
                button.transform.localPosition = Vector3.zero;
                button.SetIcon(item.Icon);
                button.SetMouseText(item.PanelName);

                button.transform.SetParent(_buttonContainer.transform, false);
                button.gameObject.SetActive(true);
                continue;
            }

            item.transform.SetAsLastSibling();
        }

        _buttonContainer.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each frame only the current state runs.
    /// </summary>
    private void Update()
    {
        _states.Update();
    }

    /// <summary>
    /// The value caps OnTransitionUpdate output from the next state update on.
    /// </summary>
    public void SetTransitionInput(float value)
    {
        _transitionInput = value;
    }

    /// <summary>
    /// Showing and hiding map to backwards and forwards tweens on this GameObject's
    /// RectTransformTweener, so IsShowing is true whenever it isn't tweening forward.
    /// </summary>
    public void GUIShow()
    {
        this.GetComponent<RectTransformTweener>().TweenBackwards();
    }

    public void GUIHide()
    {
        this.GetComponent<RectTransformTweener>().TweenForward();
    }

    public bool IsShowing()
    {
        return !this.GetComponent<RectTransformTweener>().IsTweeningForward;
    }

    /// <summary>
    /// Common base for the three states: _time starts at 0 and is fed to _transitionCurve, and
    /// SelectPanel is how the owner forwards selection requests.
    /// </summary>
    private abstract class BaseState : SimpleState<UI_BorderContainer>
    {
        protected float _time;
        protected Vector2 _sizeDelta = Vector2.zero;

        public abstract void SelectPanel(UIContainerContent panel);
        public BaseState(string name, UI_BorderContainer owner) : base(name, owner)
        {
        }

        public void SetTime(float time)
        {
            _time = time;
        }

        /// <summary>
        /// Captures the rect's current size and restarts the timer, so a state entered
        /// mid-animation tweens on from wherever the previous state left the width.
        /// </summary>
        protected void SetTimerAndPos()
        {
            _sizeDelta = _owner._contentRect.sizeDelta;
            _time = 0;
        }
    }

    /// <summary>
    /// Collapses the content rect to zero width and hides all pages; a non-null selection moves to
    /// Open.
    /// </summary>
    private class ClosedState : BaseState
    {

        Vector2 _cachedSizeDelta;


        public ClosedState(UI_BorderContainer owner) : base("Closed State", owner)
        {
            // _sizeDelta is still its zero default here, so this sets the left offset to 0 and
            // keeps the bottom offset.
            owner._contentRect.offsetMin = new Vector2(_sizeDelta.x, owner._contentRect.offsetMin.y);
        }

        public override void Begin()
        {
            SetTimerAndPos();
            // The width on entry is the starting point of the collapse lerp.
            _cachedSizeDelta = _owner._contentRect.sizeDelta;

            _owner.ShowPanel(null);
            _owner.OnExpandedChange?.Invoke(false);
        }

        /// <summary>
        /// ShowPanel must run before switching, because OpenState.Begin reads _currentContent. A
        /// null selection is ignored while closed.
        /// </summary>
        public override void SelectPanel(UIContainerContent panel)
        {
            if (panel != null)
            {
                _owner.ShowPanel(panel);
                _owner._states.SwitchState(State.Open);
            }
        }

        private float _prevTransitionUpdate;
        public override void Update()
        {
            // Lerps the width from the cached width to 0 along the curve; only x changes, and y is
            // copied from the rect.
            _sizeDelta = new Vector2(Mathf.Lerp(_cachedSizeDelta.x, 0, _owner._transitionCurve.Evaluate(_time)), _owner._contentRect.sizeDelta.y);
            if (_owner._contentRect.sizeDelta != _sizeDelta)
            {
                _owner._contentRect.sizeDelta = (_sizeDelta);
            }

            // The transition falls as the curve rises (a curve value of 0.25 gives 0.75) unless
            // _transitionInput is lower, and the event fires only when the value differs from the
            // last one sent.
            float transition = Mathf.Min(1 - _owner._transitionCurve.Evaluate(_time), _owner._transitionInput);
            if (_prevTransitionUpdate != transition)
            {
                _owner.OnTransitionUpdate?.Invoke(Mathf.Min(transition));
                _prevTransitionUpdate = transition;
            }

            // Dividing by 0.125 makes _time reach 1 after 0.125 seconds, for example about 8
            // frames at 60 fps, each adding about 0.133.
            _time += Time.deltaTime / 0.125f;
        }
    }

    /// <summary>
    /// Expands the content rect to 400 units wide while the current page is shown.
    /// </summary>
    private class OpenState : BaseState
    {
        Vector2 _cachedSizeDelta;

        public OpenState(UI_BorderContainer owner) : base("Open State", owner)
        {
        }

        public override void Begin()
        {
            SetTimerAndPos();

            // Resets the page's horizontal offset, which Switching moves while sliding;
            // _currentContent must be non-null here.
            Vector2 currentContentPosition = _owner._currentContent.Rect.anchoredPosition;
            _cachedSizeDelta = _owner._contentRect.sizeDelta;
            currentContentPosition.x = 0;
            _owner._currentContent.Rect.anchoredPosition = currentContentPosition;
            _owner.OnExpandedChange?.Invoke(true);
        }

        private float _prevTransitionUpdate;

        public override void Update()
        {
            // Same tween as Closed but towards 400 units, and the transition value rises with the
            // curve instead of falling.
            _sizeDelta = new Vector2(Mathf.Lerp(_cachedSizeDelta.x, 400f, _owner._transitionCurve.Evaluate(_time)), _owner._contentRect.sizeDelta.y);
            if (_owner._contentRect.sizeDelta != _sizeDelta)
            {
                _owner._contentRect.sizeDelta = (_sizeDelta);
            }
            float transition = Mathf.Min(_owner._transitionCurve.Evaluate(_time), _owner._transitionInput);
            if (_prevTransitionUpdate != transition)
            {
                _owner.OnTransitionUpdate?.Invoke(transition);
                _prevTransitionUpdate = transition;
            }

            _time += Time.deltaTime / 0.125f;
        }

        /// <summary>
        /// Null closes. Any other page, even the current one, goes through Switching, which is
        /// entered first and then handed the page as its target.
        /// </summary>
        public override void SelectPanel(UIContainerContent panel)
        {
            if (panel == null)
            {
                _owner._states.SwitchState(State.Close);
                return;
            }

            _owner._states.SwitchState(State.Switching);
            _owner._states.GetState().SelectPanel(panel);
        }
    }

    /// <summary>
    /// Slides the current page out by 50 units, swaps to _nextPanel through ShowPanel, slides the
    /// new page back to 0, then returns to Open. _time advances by deltaTime × 10, so each half
    /// takes about 0.1 seconds.
    /// </summary>
    private class SwitchingState : BaseState
    {
        public SwitchingState(UI_BorderContainer owner) : base("Switching State", owner)
        {
        }

        private bool _hasSwitched;
        private UIContainerContent _nextPanel;

        public override void Begin()
        {
            base.Begin();
            // Every run starts with the slide-out half.
            _time = 0f;
            _hasSwitched = false;
        }

        public override void Update()
        {
            if (_hasSwitched == false)
            {
                // With no page shown there is nothing to slide out, so the swap happens on the
                // first frame.
                if (_owner._currentContent == null)
                {
                    Switch();
                    _hasSwitched = true;
                }
                else
                {
                    // The slide-out ends once _time passes 1, and the swap happens on that frame
                    // without moving the page any further.
                    if (_time > 1f)
                    {
                        _hasSwitched = true;
                        _time = 0f;
                        Switch();
                        return;
                    }
                    else
                    {
                        Vector2 currentContentPosition = _owner._currentContent.Rect.anchoredPosition;
                        if (!_owner._flipAnim)
                            currentContentPosition.x = Mathf.Lerp(0, 50, _owner._transitionCurve.Evaluate(_time));
                        else
                            currentContentPosition.x = Mathf.Lerp(0, -50, _owner._transitionCurve.Evaluate(_time));
                        _time += Time.deltaTime * 10;
                        _owner._currentContent.Rect.anchoredPosition = currentContentPosition;
                    }
                }
            }
            else
            {
                // After the slide-in, if the shown page differs from _nextPanel the cycle restarts
                // for it. Otherwise Open takes over with its time set to 1, so its width tween
                // samples the curve's end instead of replaying from 0.
                if (_time > 1)
                {
                    if (_owner._currentContent != _nextPanel)
                    {
                        // Begin resets _time and _hasSwitched, then SelectPanel stores the target
                        // again.
                        Begin();
                        SelectPanel(_nextPanel);
                    }
                    else
                    {
                        _owner._states.SwitchState(State.Open);
                        _owner._states.GetState().SetTime(1f);
                    }
                    return;
                }
                else
                {
                    // The slide-in mirrors the slide-out, from ±50 back to 0; a curve value of 0.5
                    // gives x = 25, or −25 when flipped.
                    Vector2 currentContentPosition = _owner._currentContent.Rect.anchoredPosition;
                    if (!_owner._flipAnim)
                        currentContentPosition.x = Mathf.Lerp(50, 0, _owner._transitionCurve.Evaluate(_time));
                    else
                        currentContentPosition.x = Mathf.Lerp(-50, 0, _owner._transitionCurve.Evaluate(_time));
                    _time += Time.deltaTime * 10;
                    _owner._currentContent.Rect.anchoredPosition = currentContentPosition;
                }
            }

            base.Update();
        }

        public override void End()
        {
            base.End();
        }

        /// <summary>
        /// Null closes at once, even mid-slide. Before the swap, a new target only replaces
        /// _nextPanel, so the slide-out already running ends on the latest request.
        /// </summary>
        public override void SelectPanel(UIContainerContent panel)
        {
            if (panel == null)
            {
                _owner._states.SwitchState(State.Close);
                return;
            }
            // A new request after the swap restarts the slide, which then switches to the page asked for.
            _nextPanel = panel;
            if (_hasSwitched)
            {
                _hasSwitched = false;
                _time = 0;
                return;
            }
        }

        /// <summary>
        /// Shows _nextPanel, which makes it _currentContent for the slide-in.
        /// </summary>
        private void Switch()
        {
            _owner.ShowPanel(_nextPanel);
        }
    }
}

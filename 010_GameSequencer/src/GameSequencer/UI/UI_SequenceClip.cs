/*
 * Draws one sequencer clip as a bar whose x position and width map to the Clip's start time and
 * duration through UITimerScale. Setup binds the clip and builds one channel row per lane channel.
 * It then sizes the bar, spawns a pin per key and applies the expanded state. Dragging near an
 * edge resizes the bar, or with Left Shift on the right edge scales the clip. Dragging elsewhere
 * moves the bar. Ending any drag writes the bar's edges back to the clip's start and end times.
 * Pins and channel rows call back here to move or delete keys, and a click asks UI_GameSequencer
 * to select this clip.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameSequencer.UI
{
    public class UI_SequenceClip : FactoryItemBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {

        [SerializeField] private Image backgroundImage;
        
        /// <summary>
        /// Set in Setup. GoToPinTime and OnPointerClick use it, so Setup must run before either.
        /// </summary>
        private UI_GameSequencer _uiGameSequencer;
        
        
        [SerializeField] private UI_ClipPin pinPrefab;
        [SerializeField] private Transform pinParent;
        [SerializeField] private Transform pinPool;
        
        /// <summary>
        /// Built in Awake from the pin prefab. ReloadPins hires pins from it and returns them to
        /// it.
        /// </summary>
        private SpawnFactory<UI_ClipPin> _factory;
        
        
        [SerializeField][Header("UI Clip Channel")] private FactoryInspectorSetup<UI_ClipChannel> clipChannelFactory;
        
        [SerializeField] private UI_List channelList;
        
        /// <summary>
        /// False when no clip is bound or the clip has no lane info.
        /// </summary>
        bool expanded => _clip?.LaneInfo != null && _clip.LaneInfo.Expanded;

        /// <summary>
        /// Shows or hides every child of the channel list according to the expanded state, then
        /// rearranges the list.
        /// </summary>
        public void TryExpand()
        {
            Transform t = channelList.transform;
            
            for (int i = 0; i < t.childCount; i++)
            {
                t.GetChild(i).gameObject.SetActive(expanded);
            }
            
            channelList.Arrange();
        }
        private Clip _clip;
        private readonly List<UI_ClipPin> _activePins = new List<UI_ClipPin>();

        public Clip Clip { get { return _clip; } }
        
        private RectTransform _rect;
        
        /// <summary>
        /// Fetches the RectTransform on first use and caches it for later calls.
        /// </summary>
        private RectTransform Rect
        {
            get
            {
                if (_rect == null)
                {
                    _rect = GetComponent<RectTransform>();
                }
                return _rect;
            }
        }
        
        private SequencerManager _manager;

        /// <summary>
        /// Reused buffer for GetWorldCorners, which fills it bottom-left, top-left, top-right,
        /// bottom-right. Index 0 therefore holds the left edge and index 2 the right edge.
        /// </summary>
        private readonly Vector3[] _worldSpaceCorners = new Vector3[4];

        /// <summary>
        /// A pin's anchored x is relative to the clip, so the clip's own x is added to get a
        /// timeline position. Example: a clip at 100 and a pin at 30 scrub to the time for 130.
        /// </summary>
        public void GoToPinTime(UI_ClipPin pin)
        {
            float localTimeOffset = _rect.anchoredPosition.x + pin.GetComponent<RectTransform>().anchoredPosition.x;
            _uiGameSequencer.ScrubTime(UI_GameSequencer.UIposIntoTime(localTimeOffset));
        }
        
        private enum DragType
        {
            Idle, LeftResize, RightResize, Move, RightResizeScale
        }

        /// <summary>
        /// Chosen in OnBeginDrag and reset to Idle in OnEndDrag. It decides what each OnDrag delta
        /// does.
        /// </summary>
        private DragType _currentDragType;
        public void OnDrag(PointerEventData eventData)
        {
            Rect.GetWorldCorners(_worldSpaceCorners);
            switch (_currentDragType)
            {
                // Moves the left edge and shrinks the width by the same delta, so the right edge
                // stays put. Example: x 100 and width 50 with a delta of +10 give x 110 and width
                // 40. The width never drops below 4.
                case DragType.LeftResize:
                    Vector2 anch = Rect.anchoredPosition;
                    anch.x += eventData.delta.x;
                    Rect.anchoredPosition = anch;
                    
                    Vector2 size = Rect.sizeDelta;
                    size.x -= eventData.delta.x;
                    size.x = Mathf.Max(size.x, 4);
                    Rect.sizeDelta = size;
                    
                    // Shifts the clip's start while keys keep their timeline times. Pins are
                    // relative to the start, so they are reloaded.
                    _clip.MoveStartTimeWithoutEffectingKeys(UI_GameSequencer.UIposIntoTime(Rect.anchoredPosition.x));
                    ReloadPins();
                    break;
                // Only the bar widens here. The clip's times change in OnEndDrag.
                case DragType.RightResize:
                    Vector2 siz = Rect.sizeDelta;
                    siz.x += eventData.delta.x;
                    siz.x = Mathf.Max(siz.x, 4);
                    Rect.sizeDelta = siz;
                    break;
                case DragType.RightResizeScale:
                    Vector2 si = Rect.sizeDelta;
                    si.x += eventData.delta.x;
                    si.x = Mathf.Max(si.x, 4);
                    Rect.sizeDelta = si;
                    
                    // The right edge is the left x plus the new width. Its time becomes the clip's
                    // new end, and keys are scaled to fit.
                    float newClipEndUIPos = Rect.anchoredPosition.x + si.x;
                    _clip.MoveEndTimeWithScaling(UI_GameSequencer.UIposIntoTime(newClipEndUIPos));
                    
                    ReloadPins();
                    break;
                // Only the bar moves during the drag. ApplyScaleToClip commits the new times when
                // the drag ends.
                case DragType.Move:
                    Vector2 pos = Rect.anchoredPosition;
                    pos.x += eventData.delta.x;
                    Rect.anchoredPosition = pos;
                    break;
                case DragType.Idle:
                    break;
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            Rect.GetWorldCorners(_worldSpaceCorners);
            Vector2 pos = eventData.position;
            
            // A press within 20 pixels of the right edge is tested first, so on a bar narrower
            // than 40 pixels the right edge wins. Holding Left Shift picks scaling over plain
            // resize.
            if (Mathf.Abs(_worldSpaceCorners[2].x - eventData.position.x) < 20)
            {
                _currentDragType = Input.GetKey(KeyCode.LeftShift) ? DragType.RightResizeScale : DragType.RightResize;
            }
            else if(Mathf.Abs(_worldSpaceCorners[0].x - eventData.position.x) < 20)
            {
                _currentDragType = DragType.LeftResize;
            }
            else
            {
                _currentDragType = DragType.Move;
            }
        }
        
        public void OnEndDrag(PointerEventData eventData)
        {
            _currentDragType = DragType.Idle;
            // Commits the bar's final edges to the clip for every drag type, including a plain
            // move.
            ApplyScaleToClip();
        }

        private void Awake()
        {
            _factory = new SpawnFactory<UI_ClipPin>(pinPrefab, pinParent, 10, false, pinPool);
        }

        /// <summary>
        /// Rebuilds pins from scratch. All current pins go back to the pool, and then one pin is
        /// hired per key of the clip's viewing curve. The channel index -1 marks these as the
        /// clip's own keys. Finally, each channel row is refreshed with the animation channel at
        /// its index.
        /// </summary>
        private void ReloadPins()
        {
            //clear pins
            for (int i = 0; i < _activePins.Count; i++)
            {
                _activePins[i].ForceReturnToFactory();
            }
            _activePins.Clear();
            
            //create pins from animation curve
            if (_clip != null && _clip.UIShouldDrawKeys)
            {

                AnimationCurve curve = Clip.GetKeysForViewing.curve;
                
                for (int i = 0; i < curve.length; i++)
                {
                    UI_ClipPin pin = _factory.HireItem();
                    // Each pin receives its key's time as a UI x position and its key index for
                    // later move and delete calls.
                    pin.Setup(this, UI_GameSequencer.TimeIntoUIPos(curve[i].time), i, -1);
                    _activePins.Add(pin);
                }
            }
            
            //channels
            
            for (int i = 0; i < clipChannelFactory.List.Count; i++)
            {
                clipChannelFactory.List[i].UpgradeChannel(i, Clip.animChannels[i], this);
            }
        }

        #region PinRequests
        
        /// <summary>
        /// A channel of -1 deletes from the clip's own keys. Any other value indexes animChannels.
        /// Pins are rebuilt either way.
        /// </summary>
        public void DeletePin(int channel, int index)
        {
            if (Clip == null) return;

            if (channel == -1)
            {
                Clip.DeleteKey(index);
                ReloadPins();
                return;
            }
            
            Clip.animChannels[channel].DeleteKey(index);
            ReloadPins();
        }
        
        #endregion
        
        /// <summary>
        /// Converts a time to x by multiplying by UITimerScale, with zero mapped straight to 0.
        /// Example: time 1.5 at a scale of 100 gives x 150.
        /// </summary>
        public void UpdateUIStartFromTime(float time)
        {
            Vector2 ancPos = Rect.anchoredPosition;
            ancPos.x = time != 0
                ? time * UI_GameSequencer.UITimerScale
                : 0;
            Rect.anchoredPosition = ancPos;
        }

        /// <summary>
        /// Sets the bar width to duration times UITimerScale, in the same way as the start
        /// position.
        /// </summary>
        public void UpdateUIEndDuration(float duration)
        {
            Vector2 size = Rect.sizeDelta;

            size.x = duration != 0
                ? duration * UI_GameSequencer.UITimerScale
                : 0;

            Rect.sizeDelta = size;
        }

        void ApplyClipToUI()
        {
            if (_clip == null) return;
            
            UpdateUIStartFromTime(_clip.StartTime);
            UpdateUIEndDuration(_clip.Duration);
        }

        /// <summary>
        /// Reverses the mapping: the left edge and the left edge plus the width become the start
        /// and end times through UIposIntoTime.
        /// </summary>
        void ApplyScaleToClip()
        {
            if (Clip == null) return;
            
            float beginTime = Rect.anchoredPosition.x;
            float endTime = beginTime + Rect.sizeDelta.x;
            
            beginTime = UI_GameSequencer.UIposIntoTime(beginTime);
            endTime = UI_GameSequencer.UIposIntoTime(endTime);
            
            _clip.StartTime = beginTime;
            _clip.EndTime = endTime;
        }
        
        /// <summary>
        /// Order matters. Channel rows are hired before ReloadPins, because ReloadPins walks the
        /// factory's list. TryExpand runs last, once the rows exist.
        /// </summary>
        public void Setup(Clip clip, UI_GameSequencer uiGameSequencer)
        {
            _uiGameSequencer = uiGameSequencer;
            _clip = clip;
            backgroundImage.color = _clip.ClipColor;
            
            SetupChannels(_clip.LaneInfo.ChannelCount);
            
            ApplyClipToUI();
            ReloadPins();
            TryExpand();
        }

        /// <summary>
        /// Clears old rows and hires one per channel, bound to the channel with the same index. The
        /// list is arranged only when expanded, because TryExpand handles the collapsed case.
        /// </summary>
        private void SetupChannels(int channels)
        {
            clipChannelFactory.ClearAll();

            for (int i = 0; i < channels; i++)
            {
                UI_ClipChannel channel = clipChannelFactory.Hire(true);
                channel.UpgradeChannel(i, _clip.animChannels[i], this);
            }
            
            if (expanded)
            {
                channelList.Arrange();
            }
        }

        /// <summary>
        /// Dropping the clip makes ApplyClipToUI and Deselect return early until Setup binds a new
        /// clip.
        /// </summary>
        protected override void OnReturnToFactory()
        {
            _clip = null;
            clipChannelFactory.ClearAll();
        }
        
        #region Pin Requests

        /// <summary>
        /// Converts the pin's x to time and moves the key only when the clip draws its keys. Pins
        /// are rebuilt in every case.
        /// </summary>
        public void SetNewPinPos(int index, float pos)
        {
            float newTimePos = UI_GameSequencer.UIposIntoTime(pos);
            
            if (_clip != null && _clip.UIShouldDrawKeys)
            {
                _clip.SetKeyLocalTime(index, newTimePos);
            }
            ReloadPins();
            
        }
        
        /// <summary>
        /// Moves a channel key's time. Unlike SetNewPinPos, it does not rebuild pins.
        /// </summary>
        public void SetNewChannelPos(int index, int channel, float pos)
        {
            float newTimePos = UI_GameSequencer.UIposIntoTime(pos);
            
            if (_clip != null)
            {
                _clip.SetChannelKeyLocalTime(index, channel, newTimePos);
            }
        }
        
        #endregion

        /// <summary>
        /// Re-reads the clip into the bar's position, width and pins after the clip has changed
        /// elsewhere.
        /// </summary>
        public void ForceClipUpdate()
        {
            ApplyClipToUI();
            ReloadPins();
        }

        #region Selection
        
        public void Select()
        {
            // Selection is shown only by tinting the background grey. Deselect restores the clip's
            // own color.
            backgroundImage.color = Color.grey;
        }

        public void Deselect()
        {
            if (_clip == null) return;
            
            backgroundImage.color = _clip.ClipColor;
        }

        #endregion
        
        #region Input Handling

        public void OnPointerClick(PointerEventData eventData)
        {
            _uiGameSequencer.SelectClip(this);
        }

        #endregion
        
        
    }
}

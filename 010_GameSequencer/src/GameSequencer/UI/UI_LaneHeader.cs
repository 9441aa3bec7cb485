/*
 * Builds the left-hand header of one sequencer lane: a title, an expand toggle and one channel row
 * per channel of the lane's LaneInfo. Edits from the rows go to LaneInfo together with the
 * manager's SequencerManager and current global time, and LaneInfo pushes changed values back
 * through OnChannelValueUpdate. The header also keeps its paired clip lane at the same vertical
 * position and height, and on expand or collapse it asks the manager to re-arrange every header.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameSequencer.UI
{
    public class UI_LaneHeader : FactoryItemBehaviour
    {
        [SerializeField]
        [Header("Referecnes")]
        private RectTransform       rectTransform;
        [SerializeField]
        private UI_List           channelList;
        
        [SerializeField]
        private Toggle        toggle;
        [SerializeField]
        private TMPro.TextMeshProUGUI title;

        [SerializeField]
        [Header("Factory")]
        private FactoryInspectorSetup<UI_ChannelItem> factory;

        private UI_ClipLane                     _clipLane;

        private LaneInfo _laneInfo;
        private bool                        _expanded;
        private UI_GameSequencer            _uiManager;
        private int                         _numberOfChannels;

        /// <summary>
        /// Reads false when no LaneInfo is attached, such as after the header returns to its
        /// factory.
        /// </summary>
        private bool Expanded => _laneInfo != null && _laneInfo.Expanded;

        public RectTransform RectTransform => rectTransform;

        private void Awake()
        {
            factory.Setup(1);
        }
        
        public void Setup(string laneName, LaneInfo laneInfo, UI_ClipLane clipLane, UI_GameSequencer uiManager)
        {
            _uiManager = uiManager;
            _laneInfo   = laneInfo;
            // Removing before adding keeps a single subscription when the same LaneInfo is set up
            // again.
            _laneInfo.OnChannelValueUpdate     -= LaneInfoOnOnChannelValueUpdate;
            _laneInfo.OnChannelValueUpdate     += LaneInfoOnOnChannelValueUpdate;
            _clipLane = clipLane;
            _numberOfChannels = _laneInfo.ChannelCount;
            title.SetText(laneName);
            
            // Rows are hired in channel order, so factory.List[i] is the row for channel i, which
            // LaneInfoOnOnChannelValueUpdate relies on; every row starts at 0 until LaneInfo
            // pushes a value.
            for (int i = 0; i < _numberOfChannels; i++)
            {
                var channelItem = factory.Hire();
                channelItem.Setup(i, laneInfo.GetChannelNames()[i], 0, OnValueChanged, OnAddKeyFrame, ONSmoothChannel, ONLinearChannel);
                channelItem.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }
            
            channelList.Arrange();
            // Aligns the clip lane with this header, giving it the same y position and height
            // while keeping the lane's own width.
            _clipLane.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            var sizeDelta                                            = _clipLane.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y                                              = rectTransform.sizeDelta.y;
            _clipLane.GetComponent<RectTransform>().sizeDelta = sizeDelta;
            Expand(_laneInfo.Expanded);
        }

        private void ONLinearChannel(int obj)
        {
            _laneInfo.MakeLinearChannel(_uiManager.SequencerManager, obj);
        }

        private void ONSmoothChannel(int obj)
        {
            _laneInfo.MakeSmoothChannel(_uiManager.SequencerManager, obj);
        }

        private void LaneInfoOnOnChannelValueUpdate(int index, float value)
        {
            factory.List[index].ChangeValueWithoutNotification(value);
        }

        private void OnAddKeyFrame(int obj)
        {
            // The key is placed at the sequencer's current time, then the lane's clips refresh so
            // new pins appear.
            _laneInfo.AddKeyToChannel(_uiManager.SequencerManager,obj,_uiManager.CurrentGlobalTime);
            _clipLane.UpdateAllClips();
        }

        private void OnValueChanged(int channel, float value)
        {
            _laneInfo.TryUpdateChannelKeyValue(_uiManager.SequencerManager, channel, _uiManager.CurrentGlobalTime, value);
        }

        public void AddClip()
        {
            if (_uiManager.SequencerManager.CutsceneData != null)
            {
                _laneInfo.AddClip(_uiManager.SequencerManager);
                _uiManager.UpdateClips(_uiManager.SequencerManager.CutsceneData); 
            }
        }

        public void AddKey()
        {
            if(_uiManager.SequencerManager.CutsceneData != null)
            {
                _laneInfo.AddKey(_uiManager.SequencerManager);
                _clipLane.UpdateAllClips();
            }
        }

        public void LaneMatchPosition()
        {
            if (_clipLane == null)
                return;
            
            _clipLane.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            var sizeDelta                                            = _clipLane.GetComponent<RectTransform>().sizeDelta;
            sizeDelta.y                                              = rectTransform.sizeDelta.y;
            _clipLane.GetComponent<RectTransform>().sizeDelta = sizeDelta;
        }
        
        public void Expand(bool value)
        {
            // The state is stored on LaneInfo, so it survives the header being pooled and set up
            // again.
            _laneInfo.Expanded = value;
            var tform = channelList.transform;
            for (int i = 0; i < tform.childCount; i++)
            {
               tform.GetChild(i).gameObject.SetActive(value);
            }
            channelList.Arrange();
            // Order matters: the channel list resizes first, then all headers are re-stacked,
            // which re-aligns every clip lane, then this lane is aligned and its clips are told to
            // expand.
            ArrangeMyself();
            LaneMatchPosition();
            _clipLane.Expand(Expanded);
        }

        protected override void OnReturnToFactory()
        {
            _clipLane = null;
            // Unsubscribes before dropping the reference so LaneInfo no longer calls into this
            // pooled object.
            _laneInfo.OnChannelValueUpdate -= LaneInfoOnOnChannelValueUpdate;
            _laneInfo = null;
            factory.ClearAll();

            base.OnReturnToFactory();
        }

        private void ArrangeMyself()
        {
            _uiManager.ArrangeHeaderList();
        }
    }
}

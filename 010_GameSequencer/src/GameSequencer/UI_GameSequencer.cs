/*
 * Runs the sequencer window: it builds five lane headers with matching clip lanes from a
 * GameSequenceCutscene, fills the lanes with pooled clip widgets, tracks which clips are selected
 * and feeds the selection to the clip inspector. Each frame it moves the needle to the cutscene's
 * current time, prints that time and handles the Delete, F5 and keypad-minus shortcuts. It also
 * shrinks the active game camera's viewport above the panel, fills the unused sides with blinds,
 * and draws the cutscene's gizmos before that camera renders. SetupLanes must run before
 * UpdateClips, which addresses the lanes by hire order.
 */
using System.Collections.Generic;
using System.Globalization;
using GameSequencer.UI;
using Shapes;
using UnityEngine;

namespace GameSequencer
{
    public class UI_GameSequencer : UIMonoBehaviour
    {
        /// <summary>
        /// UI units per second of timeline, used by the conversions below, which other widgets
        /// call.
        /// </summary>
        public static float UITimerScale = 200;

        /// <summary>
        /// Subtracted from the current time before display, so a time of 3 s reads as 00:00.00.
        /// </summary>
        [SerializeField]
        private float timeOffsetSeconds = 3f;

        private readonly List<UI_SequenceClip> selectedClips = new List<UI_SequenceClip>();
        private float _currentBrowserHeight = 300;
        private float _browserHeight        = 300;
        
        private Camera _camera;
        private Camera GetGameCamera() => ActiveCameraManager.ActiveCamera;
        
        [SerializeField] private RectTransform panel;

        [SerializeField] private SequencerManager _manager;

        [SerializeField] private RectTransform    leftBlind;
        [SerializeField] private RectTransform    rightBlind;

        [SerializeField] private UI_ClipInspector clipInspector;

        [SerializeField]
        private Canvas canvas;

        [Header("Clip Factory References")]
        [SerializeField]
        private FactoryInspectorSetup<UI_SequenceClip> clipFactory;

        [Header("Lane")]
        [SerializeField]
        private FactoryInspectorSetup<UI_LaneHeader> laneHeaderFactory;

        [SerializeField]
        private FactoryInspectorSetup<UI_ClipLane> clipLaneFactory;

        [SerializeField]
        private UI_List laneHeaderList;

        [SerializeField]
        private UI_List clipLaneList;

        [Header("Needle")]
        [SerializeField]
        private UI_NeedleDrag _needle;

        [SerializeField]
        private TMPro.TextMeshProUGUI _textTime;

        /// <summary>
        /// Converts x in UI units to seconds, e.g. 300 / 200 = 1.5.
        /// </summary>
        public static float UIposIntoTime(float uipos)
        {
            if(uipos != 0)
                return uipos / UITimerScale;
            return 0;
        }

        public static float TimeIntoUIPos(float time)
        {
            return time * UITimerScale;
        }

        public SequencerManager SequencerManager => _manager;
        /// <summary>
        /// Falls back to 0 when no cutscene is loaded.
        /// </summary>
        public float CurrentGlobalTime => SequencerManager.CutsceneData?.CurrentTime ?? 0f;

        public void Open()
        {
            gameObject.SetActive(true);
            // A zero drag re-applies the stored panel height and recomputes the camera viewport.
            OnDragResize(Vector2.zero);
        }
        public void Close()
        {
            gameObject.SetActive(false);
        }



        public void SetupLanes(GameSequenceCutscene sequence)
        {
            // Clears the previous headers and lanes first; the order of the five HireLane calls
            // below then fixes the indices 0 to 4 that UpdateClips uses for each clip lane.
            laneHeaderFactory.ClearAll();
            clipLaneFactory  .ClearAll();
        
            //Setup Lanes
            HireLane(sequence.cameraCurveClips);
            HireLane(sequence.atmosphereClips);
            HireLane(sequence.creatureClips01);
            HireLane(sequence.creatureClips02);
            HireLane(sequence.creatureClips03);

            ArrangeHeaderList();
        }

        public void ArrangeHeaderList()
        {
            laneHeaderList.Arrange();
        
            // After stacking, each header moves its clip lane to its own y position and height
            // before the clip lanes are stacked.
            for (int i = 0; i < laneHeaderList.transform.childCount; i++)
            {
                laneHeaderList.transform.GetChild(i).GetComponent<UI_LaneHeader>().LaneMatchPosition();
            }
        
            clipLaneList  .Arrange();
        }
        private void HireLane<T> (Lane<T> lane) where T:Clip
        {
            // Each lane gets a clip lane hired just before its header, so both factories' lists
            // stay index-aligned.
            UI_ClipLane clipLane = clipLaneFactory.Hire();
            clipLane.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            UI_LaneHeader laneHeader = laneHeaderFactory.Hire();
            laneHeader.Setup(lane.name, lane.LaneInfo, clipLane, this);
            laneHeader.RectTransform.anchoredPosition = Vector2.zero;
        }

        private void Awake()
        {
            clipFactory  .Setup(10);
            laneHeaderFactory.Setup(5);
            clipLaneFactory.Setup(5);
        }

        public void ScrubTime(float time)
        {
            if(_manager.CutsceneData == null)
                return;
            _manager.CutsceneData.CurrentTime = time;
        }


        public void UpdateClips(GameSequenceCutscene sequence)
        {
            if(sequence == null)
                return;
            // Deselecting also hides the clip inspector, whose OnDisable drops its clip and any
            // pick mode, so callers that keep editing must reopen it.
            DeselectAlLClips();
            clipFactory  .ClearAll();
            // Assumes SetupLanes has hired the five lanes in this same order.
            AddClipsToLane(sequence.cameraCurveClips, clipLaneFactory.List[0]);
            AddClipsToLane(sequence.atmosphereClips,  clipLaneFactory.List[1]);
            AddClipsToLane(sequence.creatureClips01,  clipLaneFactory.List[2]);
            AddClipsToLane(sequence.creatureClips02,  clipLaneFactory.List[3]);
            AddClipsToLane(sequence.creatureClips03,  clipLaneFactory.List[4]);
        }

        private void AddClipsToLane<T>(Lane<T> lane, UI_ClipLane uiLane) where T : Clip
        {
            float timeOffset = 0;
            for (int i = 0; i < lane.clips.Count; i++)
            {
                var clip    = clipFactory.Hire();
                // timeOffset stays 0, so each clip widget is placed at x 0 in its lane before
                // Setup is called.
                clip.GetComponent<RectTransform>().anchoredPosition =
                    new Vector3(timeOffset, 0, 0);
                clip.gameObject.SetActive(true);
                uiLane.AddClipUI(clip);
                clip.Setup(lane.clips[i], this);
            }
        }
        public void SelectClip(UI_SequenceClip uiClip, bool add = false)
        {
            // With add true, a clip already in the selection is left alone and the inspector is
            // not reopened for it.
            if (!add)
                DeselectAlLClips();

            if (!selectedClips.Contains(uiClip))
            {
                selectedClips.Add(uiClip);
                uiClip.Select();
                
                
                clipInspector.Open(uiClip.Clip);
            }
        }

        private void DeselectAlLClips()
        {
            for (int i = 0; i < selectedClips.Count; i++)
            {
                selectedClips[i].Deselect();
            }
            selectedClips.Clear();
            clipInspector.gameObject.SetActive(false);
        }

        private void Update()
        {
            if(_manager.CutsceneData == null)
                return;

            _needle.SetTime(_manager.CutsceneData.CurrentTime);
            
            if (Input.GetKeyDown(KeyCode.Delete))
                DeleteSelected();

            // Shows the time minus the offset as minutes, seconds and hundredths, e.g. 65.5 s with
            // a 3 s offset reads 01:02.50.
            var timeSpan = System.TimeSpan.FromMilliseconds((CurrentGlobalTime - timeOffsetSeconds) * 1000);
            _textTime.SetText(timeSpan.ToString(@"mm\:ss\.ff", System.Globalization.CultureInfo.InvariantCulture));
            
            if (Input.GetKeyUp(KeyCode.F5))
                UpdateClips(_manager.CutsceneData);
            
            if (Input.GetKeyUp(KeyCode.KeypadMinus))
                HideUI(!canvas.enabled);
        }

        private void DeleteSelected()
        {
            // Each clip is removed from the cutscene data and its widget returned to the pool;
            // UpdateClips then rebuilds all lanes and empties the selection.
            for (int i = 0; i < selectedClips.Count; i++)
            {
                _manager.CutsceneData.DeleteClip(selectedClips[i].Clip);
                selectedClips[i].ForceReturnToFactory();
            }
            UpdateClips(_manager.CutsceneData);
        }

        public virtual void DrawShapes(Camera cam)
        {
            if(_manager.CutsceneData == null)
                return;
            
            using (Draw.Command(cam))
            {
                Draw.ResetAllDrawStates();
                _manager.CutsceneData.RunAllGizmos(cam);
            }
        }
        
        void OnCameraPreRender(Camera cam)
        {
            // Preview and reflection cameras are skipped, and only the active game camera gets the
            // gizmos.
            switch (cam.cameraType)
            {
                case CameraType.Preview:
                case CameraType.Reflection:
                    return;
            }
            if (cam == GetGameCamera())
            {
                DrawShapes(cam);
            }
        }
        
        public virtual void OnEnable()
        {
            SetCameraRect();
            // Removing first prevents a second subscription if OnEnable runs twice without
            // OnDisable.
            Camera.onPreRender -= OnCameraPreRender;
            Camera.onPreRender += OnCameraPreRender;
        }
        
        public virtual void OnDisable()
        {
            ResetCamRect();
            Camera.onPreRender -= OnCameraPreRender;
        }

        private void SetCameraRect()
        {
            if (!ActiveCameraManager.HasInstance || ActiveCameraManager.ActiveCamera == null)
                return;
            
            // Example at 1080 px height with a 300 px panel: normal is 300/1080 ≈ 0.278, so the
            // viewport starts 27.8% up; a 16:9 image in the remaining 780 px needs 1386.7 px of
            // width, which leaves 533.3 px on a 1920 px screen, split into two 266.7 px blinds.
            int height       = Screen.height;
            float normal     = 1f / height;
            normal *= _currentBrowserHeight;
            GetGameCamera().rect  = new Rect(0f, normal, 1f, 1f);

            float newAspectRatio = height * (1f-normal) * 16f/9f;
            var   delta          = Screen.width - newAspectRatio;
            rightBlind.SetWidth(delta * 0.5f);
            leftBlind .SetWidth(delta * 0.5f);
        }

        private void ResetCamRect()
        {
            rightBlind.SetWidth(0);
            leftBlind .SetWidth(0);
            GetGameCamera().rect = new Rect(0f, 0f, 1f, 1f);
        }

        public void ToggleMinimizeUI(bool value)
        {
            Vector2 pos = panel.anchoredPosition;
            // Minimizing moves the panel down by its height minus 40, e.g. y = -260 for a 300 high
            // panel.
            pos.y = value ? -(_currentBrowserHeight - 40f) : 0f;
            panel.anchoredPosition = pos;
        }

        public void HideUI(bool enable)
        {
            if (enable)
            {
                canvas.enabled = true;
                SetCameraRect();
            }
            else
            {
                canvas.enabled = false;
                ResetCamRect();
            }
        }

        public void OnDragResize( Vector2 drag)
        {
            _browserHeight += drag.y;
            // The height stays between 180 and 600 UI units, and the camera viewport is recomputed
            // to sit above the new height.
            _browserHeight =  Mathf.Clamp(_browserHeight, 180,600);
            panel.SetHeight(_browserHeight);
            _currentBrowserHeight = _browserHeight;
            SetCameraRect();
        }
    }
}

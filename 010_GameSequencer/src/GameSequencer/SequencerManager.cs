/*
 * SequencerManager is the scene component that owns the current cutscene. It loads a cutscene from
 * a file-list selection, advances it each frame, maps the Space and P keys to playback and saves
 * to a Sequences folder beside the project's Assets folder. Start makes an empty cutscene if none
 * is loaded, takes its camera and photo-mode references from a CinemaBoardTool in the scene,
 * initializes clips and the UI, then deactivates the object. The file-selection handler is
 * subscribed only while the component is enabled.
 */
using System.IO;
using GameSequencer.FileList;
using UnityEngine;

namespace GameSequencer
{
    public class SequencerManager : MonoBehaviour
    {
        [SerializeField] private bool clearAllDataOnStart;
        private const string _PLAYER_PREF_SAVE = "GAMESEQUENCE";

        [SerializeField] private UI_GameSequencer ui;
        [SerializeField] private FileList.FileList fileList;
        private GameSequenceCutscene _cutsceneData;
        private MovementClip _recordClip;
        private float _timer;
        [SerializeField] private float timeScale;
        private bool _playing;
        private const string _FOLDERNAME = "Sequences";
        private const string _EXTENSION = "tsSequence";

        [SerializeField] private GUIPhotoMode _guiPhotoMode;
        [SerializeField] private PhotoMode _photoMode;
        [SerializeField] private TS_CameraShaker camShaker;

        public Transform runCamTransform;
        public Transform captureCamTransform;

        public static string GetSaveFolder()
        {
            // Application.dataPath is the Assets folder, so its parent is the project (or player)
            // root; the folder is created if it is missing.
            var saveFolder = Path.Combine(Directory.GetParent(Application.dataPath).FullName, _FOLDERNAME);
            MakeSureFolderExist(saveFolder);
            return saveFolder;
        }

        private static void MakeSureFolderExist(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        public TS_CameraShaker CamShaker => camShaker;

        public PhotoMode PhotoMode => _photoMode;

        public GUIPhotoMode GUIPhotoMode => _guiPhotoMode;

        public GameSequenceCutscene CutsceneData => _cutsceneData;

        /// <summary>
        /// True only while photo mode uses the CineCam control style.
        /// </summary>
        public bool IsCameraOnCurve => _photoMode.GetCameraControlStyle() == PhotoMode.CameraControlStyle.CineCam;

        private bool _liveCam = true;

        public void ToggleCamera(bool value)
        {
            if (value)
            {
                _photoMode.SwitchCameraControls(PhotoMode.CameraControlStyle.CineCam);
                if (CutsceneData != null)
                {
                    // Resamples right after switching to CineCam, so curve-driven clips place the
                    // camera for the current time without waiting for playback.
                    _cutsceneData.SampleAtCurrentTime(_cutsceneData.CurrentTime);
                }
            }
            else
            {
                _photoMode.SwitchCameraControls(PhotoMode.CameraControlStyle.FreeCam);
            }
        }

        public void SetTimeScale(float timeScale)
        {
            this.timeScale = timeScale;
        }

        public void Update()
        {
            if (_cutsceneData == null) return;
            
            // The clock advances before the keys are read, so a play or stop key takes effect from
            // the next frame.
            _cutsceneData.Update(timeScale);
            
            if (Input.GetKeyDown(KeyCode.Space))
            {
                if (_cutsceneData.IsPlaying)
                {
                    _cutsceneData.Stop();
                }
                else
                {
                    _cutsceneData.Play();
                }
            }

            // On release of P: stops if playing, otherwise restarts from time 0.
            if (Input.GetKeyUp(KeyCode.P))
            {
                if (_cutsceneData.IsPlaying)
                {
                    _cutsceneData.Stop();
                }
                else
                {
                    _cutsceneData.PlayFromStart();
                }
            }

            if (_recordClip != null && _recordClip.IsRecording)
            {
                // The timer passed here counts up separately from the cutscene clock, and it only
                // advances while a recording is active.
                _recordClip.RecordMovement(_timer);
                _timer += Time.deltaTime;
            }
        }

        public void AddClip(int index)
        {
            if (CutsceneData == null) return;
            switch ((GameSequenceCutscene.Lanes)index)
            {
                case GameSequenceCutscene.Lanes.Camera: break;
                case GameSequenceCutscene.Lanes.Atmosphere: break;
                case GameSequenceCutscene.Lanes.Creature01: break;
                case GameSequenceCutscene.Lanes.Creature02: break;
            }
        }

        private void OnEnable()
        {
            // Removing before adding keeps repeated enables from subscribing the handler twice.
            fileList.OnFileSelected -= FileListOnOnFileSelected;
            fileList.OnFileSelected += FileListOnOnFileSelected;


            if (_photoMode != null)
            {
                _photoMode.SwitchCameraControls(PhotoMode.CameraControlStyle.FreeCam);
            }
        }

        /// <summary>
        /// The argument is used as a full file path. If the load fails, the current cutscene and UI
        /// stay as they were.
        /// </summary>
        private void FileListOnOnFileSelected(string obj)
        {
            Debug.Log(obj);
            var cutscene = GameSequenceCutscene.Load(obj);
            if (cutscene != null)
            {
                _cutsceneData = cutscene;
                _cutsceneData.InitializeClips(this);
                ui.SetupLanes(cutscene);
                ui.UpdateClips(cutscene);
            }
        }

        private void Start()
        {
            if (_cutsceneData == null)
            {
                _cutsceneData = new GameSequenceCutscene();
            }

            // Runs before InitializeClips, so the references the clips receive through the manager
            // are already the ones taken from the board tool.
            Hookup();

            _cutsceneData.InitializeClips(this);
            ui.SetupLanes(_cutsceneData);
            ui.UpdateClips(_cutsceneData);

            // Deactivating triggers OnDisable, which unsubscribes from the file list until the
            // object is enabled again.
            gameObject.SetActive(false);
        }
        
        private void Hookup()
        {
            // When a board tool exists, its references replace the serialized ones and this object
            // is moved under the same parent.
            var boardTool = FindObjectOfType<CinemaBoardTool>();
            if (boardTool != null)
            {
                transform.SetParent(boardTool.transform.parent);

                _guiPhotoMode = boardTool.gui;
                _photoMode = boardTool.photoMode;
                camShaker = boardTool.cameraShaker;

                runCamTransform = boardTool.runCamTransform;
                captureCamTransform = boardTool.captureCamTransform;
            }
        }

        private void OnDisable()
        {
            fileList.OnFileSelected -= FileListOnOnFileSelected;
            Debug.Log("Cutscene saved");
        }

        public void OpenFiles()
        {
            fileList.OpenDirectory(GetSaveFolder(), _EXTENSION);
        }

        public void SaveAs()
        {
            if (_cutsceneData == null)
            {
                return;
            }

            // The prompt is prefilled with the current file name; empty input saves nothing. For
            // input "intro", the path becomes Sequences/intro.tsSequence and the file name becomes
            // "intro" before saving.
            SystemMessage.AskForTextInput("Name of Sequence,", $"Set the sequence name", "Save", (s) =>
            {
                if (!string.IsNullOrEmpty(s))
                {
                    var path = Path.Combine(GetSaveFolder(), s + $".{_EXTENSION}");
                    _cutsceneData.combinedPath = path;
                    _cutsceneData.fileName = Path.GetFileNameWithoutExtension(path);
                    _cutsceneData.Save();
                }
            }, null, "Cancel", null, inputString: _cutsceneData.fileName);
        }

        public void Save()
        {
            if (_cutsceneData == null)
            {
                return;
            }

            // A cutscene with a known path is saved in place; otherwise the user is asked for a
            // name.
            if (!string.IsNullOrEmpty(_cutsceneData.combinedPath))
            {
                _cutsceneData.Save();
                return;
            }
            SaveAs();
        }
    }
}

/*
 * Shows one tutorial. The localized title is typed out character by character, and the localized
 * content has its input placeholders replaced by action names or sprite icons. A video is loaded
 * from an asset bundle in the Tutorials data folder. Open and Close fade the panel's alpha and
 * slide it, and a finished Close also hides the video and raises OnTutorialChange with null.
 * Bundles are cached as VideoLoader objects by name, and only the most recently requested one is
 * played when it finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.Video;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Tweening;

public class UITutorialDisplay : MonoBehaviour
{
    [Serializable]
    private class StringLookup : DictionaryList<string, Sprite> { }

    [SerializeField, Header("References")] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI content;
    [SerializeField, Header("Text Icon Replace Dictionary")] private StringLookup iconLookup = new StringLookup();
    [SerializeField] private TMP_SpriteAsset spriteAsset;
    [SerializeField] private VideoPlayer videoPlayer;
    [SerializeField] private RawImage rawImage;

    [SerializeField] private CanvasGroup _group;
    private RectTransform _rect;
    private readonly DictionaryList<string, VideoLoader> _loaders = new DictionaryList<string, VideoLoader>();

    private LocalizedString _titleLocalizedString;
    private LocalizedString _contentLocalizedString;
    private TutorialItemAsset _tutorialAsset;

    /// <summary>
    /// Raised with the asset when a tutorial is displayed, and with null once closing finishes.
    /// </summary>
    public static event Action<TutorialItemAsset> OnTutorialChange;
    
    private Tween _openTween;
    private Tween _titleTween;
    private Tween _displayVideoTween;

    

    public static string GetTutorialPath()
    {
        return Path.Combine(AssetDb.GetTaleWeaverDataDir(), "Tutorials");
    }

    public void Open()
    {
        gameObject.SetActive(true);
        _openTween?.Destroy();
        // Tweens from the current alpha, so reopening during a close continues from where the fade
        // stopped; the same value drives the slide from y -20 to 0.
        _openTween = Tween.to(_group.alpha, 
            1f, 
            0.2f, 
            Tween.EaseType.easeInCubic, 
            (tween) => 
            {
                _group.alpha = (float)tween.Value;
                var anchoredPosition = _rect.anchoredPosition;
                anchoredPosition.y = Mathf.Lerp(-20, 0, (float) tween.Value);
                _rect.anchoredPosition = anchoredPosition;
            });   
    }

    public void Close()
    {
        _openTween?.Destroy();
        // The object stays active during the fade and is deactivated only in the completion
        // callback, together with the video image.
        gameObject.SetActive(true);
        _openTween?.Destroy();
        _openTween = Tween.to(_group.alpha, 
            0f, 
            0.2f, 
            Tween.EaseType.easeOutCubic, 
            (tween) => 
            {
                _group.alpha = (float)tween.Value;
                var anchoredPosition = _rect.anchoredPosition;
                anchoredPosition.y = Mathf.Lerp(-20, 0, (float) tween.Value);
                _rect.anchoredPosition = anchoredPosition;
            }, (tween) =>
            {
                gameObject.SetActive(false);
                rawImage.gameObject.SetActive(false);
                OnTutorialChange?.Invoke(null);
            });
    }

    public void DisplayTutorial(TutorialItemAsset tutorialItemAsset)
    {
        _tutorialAsset = tutorialItemAsset;
        
        // Clears the old text before the new strings arrive.
        title.SetText("");
        content.SetText("");
        
        if (_titleLocalizedString != null)
        {
            // Detaches the handlers from the previous asset's strings so they no longer write into
            // this display.
            _titleLocalizedString.StringChanged -= TitleChanged;
        }

        _titleLocalizedString = tutorialItemAsset.Title;
        _titleLocalizedString.StringChanged += TitleChanged;
        
        if (_contentLocalizedString != null)
        {
            _contentLocalizedString.StringChanged -= ContentChanged;
        }
        
        _contentLocalizedString = tutorialItemAsset.Content;
        _contentLocalizedString.StringChanged += ContentChanged;

        // Besides the change events, each string is also requested once directly and written when
        // its async handle completes.
        tutorialItemAsset.Content.GetLocalizedString().Completed += (handle) => { ContentChanged(handle.Result); };
        tutorialItemAsset.Title.GetLocalizedString().Completed += (handle) => { TitleChanged(handle.Result); };

        LoadVideo(tutorialItemAsset.videoPath);
        OnTutorialChange?.Invoke(tutorialItemAsset);
    }

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();
        gameObject.SetActive(false);
    }

    private void TitleChanged(string value)
    {
        _titleTween?.Destroy();
        title.SetText(value);
        // Reveals the title by animating maxVisibleCharacters from 0 to length+1 over 0.2 s; a
        // 10-character title ends at 11, fully visible.
        _titleTween = Tween.to(0f,
            (float)(value.Length + 1),
            0.2f,
            Tween.EaseType.easeOutCubic,
            tween => title.maxVisibleCharacters = Mathf.RoundToInt((float) tween.Value));
    }

    private void ContentChanged(string value)
    {
        // Ignored until an asset is set, since its input list supplies the replacements.
        if (_tutorialAsset == null || string.IsNullOrEmpty(value)) return;
        
        //find all action bindings and replace the [index] placeholders
        for (int i = 0; i < _tutorialAsset.inputList.Count; i++)
        {
            // Placeholder [i] maps to the i-th input action. It becomes that action's string, or a
            // sprite tag when iconLookup has an entry for it, wrapped in white colour. For
            // example, "Press [0]" with action string Click and no icon becomes "Press
            // <color=white>Click</color>".
            string stringReplacement = _tutorialAsset.inputList[i].Action.ActionString;

            //see if it's in the icon lookup
            if (iconLookup.ContainsKey(stringReplacement))
            {
                stringReplacement = $"<sprite name=\"{iconLookup[stringReplacement].name}\">";
            }
            
            string keyString = $"[{i}]";
            value = value.Replace(keyString, $"<color=white>{stringReplacement}</color>");

        }

        content.SetText(value);
    }

    private void OnDisable()
    {
        ClearAllVideos(false);
    }
    /// <summary>
    /// On destroy, bundles still loading are dropped too; Clear flags each one so it is unloaded as
    /// soon as its load completes.
    /// </summary>
    private void Cleanup()
    {
        ClearAllVideos(true);
        _titleLocalizedString = null;
        _contentLocalizedString = null;
        _tutorialAsset = null;
    }
    private void OnDestroy()
    {
        Cleanup();
    }

    /// <summary>
    /// Unloads every bundle together with its loaded assets, then forgets the loaders, so the next
    /// request reloads from disk. Runs on disable, so closing the panel drops all videos; a bundle
    /// still loading is kept for the next open and dropped at destroy.
    /// </summary>
    private void ClearAllVideos(bool evenLoading)
    {
        // Iterates backwards because entries are removed during the loop.
        for (int i = _loaders.Count - 1; i >= 0; i--)
        {
            var loader = _loaders.List[i];
            if (evenLoading || !loader.IsLoading)
            {
                loader.Clear();
                _loaders.Remove(loader.Name);
            }
        }
    }

    private string _currentBundle = "";
    private void LoadVideo(string bundleName)
    {
        _currentBundle = bundleName;
        // A new loader starts loading in its constructor and calls back when done. An existing
        // loader is replayed here only if it has already finished, because one still loading will
        // call back on its own.
        if (!_loaders.ContainsKey(bundleName))
        {
            VideoLoader loader = new VideoLoader(bundleName, OnVideoLoadedCallback);
            _loaders.Add(bundleName, loader);
        }
        else
        {
            if (_loaders[bundleName].IsFinished)
            {
                OnVideoLoadedCallback(_loaders[bundleName]);
            }
        }
    }

    private void OnVideoLoadedCallback(VideoLoader obj)
    {
        // Ignores a loader that finishes after another tutorial was requested, so an earlier slow
        // video never replaces the current one.
        if (_currentBundle == obj.Name)
        {
            videoPlayer.clip = obj.Video;
            videoPlayer.Play();
            DisplayVideoImage();
        }
    }

    private void DisplayVideoImage()
    {
        _displayVideoTween?.Destroy();
        rawImage.gameObject.SetActive(true);
        // Fades the video image in from transparent white over 0.2 s.
        _displayVideoTween = Tween.to(new Color(1, 1, 1, 0),
            new Color(1, 1, 1, 1),
            0.2f,
            Tween.EaseType.easeInCubic,
            tween => rawImage.color = (Color) tween.Value);
    }

    /// <summary>
    /// Loads a bundle from the tutorial folder asynchronously, then loads the VideoClip named
    /// "video" from it. IsLoading turns false on a bundle failure or when the asset load ends.
    /// IsFinished turns true only when a clip was found, which is also the only case where OnLoaded
    /// fires.
    /// </summary>
    private class VideoLoader
    {
        private Action<VideoLoader> OnLoaded;
        private readonly AssetBundleCreateRequest _bundleRequest;

        private AssetBundleRequest _assetLoadRequest;
        private AssetBundle _bundle;

        public string Name { get; }
        public bool IsFinished { get; private set; }
        public bool IsLoading { get; private set; } = true;

        public VideoClip Video { get; private set; }

        private string _videoName;
        private bool _cleared;

        public VideoLoader(string bundleName, Action<VideoLoader> OnLoadedCallback)
        {
            Name = bundleName;
            OnLoaded = OnLoadedCallback;
            IsFinished = false;

            var bundlesFolderPath = GetTutorialPath();
            
            string path = System.IO.Path.Combine(bundlesFolderPath, Name);
            _bundleRequest = AssetBundle.LoadFromFileAsync(path);
            _bundleRequest.completed += BundleRequestOncompleted;
        }

        private void BundleRequestOncompleted(AsyncOperation obj)
        {
            _bundle = _bundleRequest.assetBundle;
            // If Clear ran while loading, the owner has already let go, so the bundle is unloaded
            // here and nothing further happens.
            if (_cleared)
            {
                if (_bundle != null)
                {
                    _bundle.Unload(true);
                }
                return;
            }

            // The asset names are only logged.
            var fileNames = _bundle != null ? _bundle.GetAllAssetNames() : new string[0];
            Debug.Log($"Found asset {fileNames.Length} names ");
            for (int i = 0 ; i < fileNames.Length ; i++ )
            {
                Debug.Log(fileNames[i]);
            }

            if (_bundle != null)
            {
                _assetLoadRequest = _bundle.LoadAssetAsync<VideoClip>("video");
                _assetLoadRequest.completed += AssetLoadRequestOncompleted;
            }
            else
            {
                IsLoading = false;
                Debug.Log("Failed to Load Asset bundle " + Name);
            }
        }

        private void AssetLoadRequestOncompleted(AsyncOperation obj)
        {
            // If the asset is missing, IsFinished stays false and no callback runs, so LoadVideo
            // will never replay this loader.
            IsLoading = false;
            if (_assetLoadRequest.asset != null)
            {
                Video = _assetLoadRequest.asset as VideoClip;
                IsFinished = true;
                OnLoaded?.Invoke(this);
            }
        }

        public void Clear()
        {
            // Setting _cleared and dropping the callback cover a load still in flight; a bundle
            // that has already loaded is unloaded with its assets now.
            _cleared = true;
            OnLoaded = null;
            if (_bundle != null)
            {
                _bundle.Unload(true);
            }
        }
    }
}

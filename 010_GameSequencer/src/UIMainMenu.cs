/*
 * Drives the main menu: chooses which display group of child GUI items is visible, shows the
 * signed-in user's name, skips the intro timeline after the first visit, and keeps the
 * login-screen volume in PlayerPrefs. Other code reaches it through the static AutoLoginSucceeded,
 * which does nothing when no instance exists. Subscriptions made in OnEnable are removed in
 * OnDisable, which also saves the volume.
 */
using Bounce.Singletons;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

public class UIMainMenu : SingletonBehaviour<UIMainMenu>
{
    [SerializeField] bool _loginUsingSteam = true;
    [SerializeField] GameObject _loggedInPanel = null;
    [SerializeField] TextMeshProUGUI _txtNameTag = null;
    [SerializeField] Slider _slider = null;

    [Header("Display Groups")]
    [SerializeField] GUIDisplayGroups _uigroup_steamlogin = null;
    [SerializeField] GUIDisplayGroups _uigroup_regularlogin = null;
    [SerializeField] GUIDisplayGroups _uigroup_loggedIn = null;
    [SerializeField] GUIDisplayGroups _uigroup_campaignView = null;

    [SerializeField] PlayableDirector _director;

    //PRIVATE
    float _cachedVolume = 0;
    
    const string LOGINSCREEN_VOLUME_KEY = "LoginscreenVolumeKey";

    void Start()
    {
        // With Steam login the Steam login group is shown at start; otherwise no group is chosen
        // here.
        if(_loginUsingSteam)
        {
            HandleGroups(_uigroup_steamlogin);
        }

        // _introPlayed is static, so it survives scene reloads within the process: the first Start
        // plays the intro and later ones jump the director past it.
        if (!_introPlayed)
        {
            _introPlayed = true;            
        }
        else
        {
            _director.time = 8.066666603088379; //set the director to skip the intro
        }

        SetInitialVolume();

        GameSettings.InitStaticSettings();
    }

    void OnEnable()
    {
        // The current scale is applied at once, since the event only reports later changes.
        UIScaleChange(GameSettings.UIScale);
        // Removing before adding means this handler is never subscribed twice.
        GameSettings.OnUIScaleChange -= UIScaleChange;
        GameSettings.OnUIScaleChange += UIScaleChange;

        BackendManager.OnLocalUserNameUpdated -= LocalUsernameUpdated;
        BackendManager.OnLocalUserNameUpdated += LocalUsernameUpdated;
    }

    void OnDisable()
    {
        GameSettings.OnUIScaleChange -= UIScaleChange;

        BackendManager.OnLocalUserNameUpdated -= LocalUsernameUpdated;
        
        StoreVolume();
    }

    static bool _introPlayed = false;


    public static void AutoLoginSucceeded()
    {
        if(HasInstance)
        {
            Instance._txtNameTag.text = BackendManager.Username;
            Instance.HandleGroups(Instance._uigroup_loggedIn);
        }
    }

    void LocalUsernameUpdated()
    {
        _txtNameTag.text = BackendManager.Username;
    }

    /// <summary>
    /// Shows every child GUI item in currentGroup and hides all others, inactive children included.
    /// Items already in the right state are left alone, so show and hide calls only run on a
    /// change.
    /// </summary>
    void HandleGroups(GUIDisplayGroups currentGroup)
    {
        var childrenThatNeedToStopShowing = GetComponentsInChildren<GUIDisplayItemBase>(true);

        for (var i = 0; i < childrenThatNeedToStopShowing.Length; i++)
        {
            if (currentGroup._displayItem.Contains(childrenThatNeedToStopShowing[i]))
            {
                if (!childrenThatNeedToStopShowing[i].IsShowing())
                {
                    childrenThatNeedToStopShowing[i].GUIShow();
                }
            }
            else
            {
                if (childrenThatNeedToStopShowing[i].IsShowing())
                {
                    childrenThatNeedToStopShowing[i].GUIHide();
                }
            }
        }
    }

    void UIScaleChange(float scale)
    {        
        // Looks up the CanvasScaler on each call, so this object needs one.
        GetComponent<CanvasScaler>().scaleFactor = scale;        
    }

    public void OpenCampaignWindow()
    {
        HandleGroups(_uigroup_campaignView);

        _loggedInPanel.SetActive(true);
    }

    public void ExitGame()
    {
        AppStateManager.Quit();
    }

    void SetInitialVolume()
    {
        // The first run defaults the volume to 1.0 and saves it, so the read below always finds
        // the key.
        if (!PlayerPrefs.HasKey(LOGINSCREEN_VOLUME_KEY))
        {
            PlayerPrefs.SetFloat(LOGINSCREEN_VOLUME_KEY, 1.0f);
        }

        // The saved value is applied to the loading overlay before the slider is set to it.
        _cachedVolume = PlayerPrefs.GetFloat(LOGINSCREEN_VOLUME_KEY);
        SetVolume(_cachedVolume);
        _slider.value = _cachedVolume;
    }

    void StoreVolume()
    {
        PlayerPrefs.SetFloat(LOGINSCREEN_VOLUME_KEY, _cachedVolume);
    }

    public void SetVolume(float value)
    {
        // Only cached here; it reaches PlayerPrefs when StoreVolume runs from OnDisable.
        _cachedVolume = value;
        LoadingOverlayManager.SetVolume(value);
    }
}

/*
 * Shows or hides the compass UI according to the compass setting and photo mode, and shows the
 * set-north button only to a game master.
 */
using UnityEngine;

public class UI_InGameCompass : MonoBehaviour
{
    [SerializeField]
    private GameObject setNorthButton; 
    
    /// <summary>
    /// Subscribing here rather than in OnEnable keeps the handlers alive while this object
    /// deactivates itself. Removing first stops a handler from being added twice.
    /// </summary>
    private void Awake()
    {
        InGameCompass.OnCompassEnabledChanged -= CompassEnabledChanged;
        InGameCompass.OnCompassEnabledChanged += CompassEnabledChanged;

        PhotoMode.OnPhotoModeToggle -= PhotoModeOnOnPhotoModeToggle;
        PhotoMode.OnPhotoModeToggle += PhotoModeOnOnPhotoModeToggle;
        
        LocalClient.OnIsGmStatusChange -= OnIsGmStatusChange;
        LocalClient.OnIsGmStatusChange += OnIsGmStatusChange;
    }

    private void OnIsGmStatusChange(bool obj)
    {
        setNorthButton.SetActive(obj);
    }

    private void PhotoModeOnOnPhotoModeToggle(bool obj)
    {
        obj = !obj; //if in photo mode dont display;
        // Leaving photo mode shows the UI again only when the compass setting is on.
        gameObject.SetActive(obj && InGameCompass.IsEnabled);
    }

    private void OnDestroy()
    {
        InGameCompass.OnCompassEnabledChanged -= CompassEnabledChanged;
        PhotoMode.OnPhotoModeToggle -= PhotoModeOnOnPhotoModeToggle;
        LocalClient.OnIsGmStatusChange -= OnIsGmStatusChange;
    }

    private void CompassEnabledChanged(bool obj)
    {
        gameObject.SetActive(obj);
    }

    private void Start()
    {
        gameObject.SetActive(InGameCompass.IsEnabled);
        OnIsGmStatusChange(LocalClient.IsInGmMode);
    }

    public void OnSetNorth()
    {
        InGameCompass.SetNewNorth();
    }
}

/*
 * Shows the cached build ID when enabled, and keeps it current through SteamManager's build-ID
 * event while enabled. The label is grey and the number orange.
 */
using TMPro;
using UnityEngine;

public class UI_ShowBuildID : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI? buildIDText;
    
    private void OnEnable()
    {
        SetIDText(SteamManager.CachedBuildID);
        SteamManager.OnBuildIDChanged -= SetIDText;
        SteamManager.OnBuildIDChanged += SetIDText;
    }

    private void OnDisable()
    {
        SteamManager.OnBuildIDChanged -= SetIDText;
    }

    private void SetIDText(int buildId)
    {
        buildIDText!.SetText($"<color=grey>BuildID</color> <color=#FF6700>{buildId}</color>");
    }
}

/*
 * Drives the play and invite controls next to the campaign list. The play button starts hidden.
 * Each frame it is hidden only while nothing is selected and its label reads "HOST", and shown
 * otherwise. Play joins CampaignPanel.Selected. Redeeming an invite sends the typed code and
 * passes the same join-and-transition routine as the success callback.
 */
using UnityEngine;
using TMPro;
using GarteTro;
using Unity.Mathematics;

public class HostOrJoin : MonoBehaviour
{
    [SerializeField] private TMP_InputField _joinIDInput;
    [SerializeField] private TextMeshProUGUI _playButtonText;
    [SerializeField] private CampaignPanel _campaignPanel;

    private void Awake()
    {
        _playButtonText.transform.parent.gameObject.SetActive(false);
        // Seeds UnityEngine.Random from the time since startup, multiplied by 10000.
        UnityEngine.Random.InitState((int)(Time.time * 10000));
    }

    private void Update()
    {
        // Compares the label text exactly, so "HOST" in any other case does not hide the button.
        if (_campaignPanel.Selected == null && _playButtonText.text == "HOST")
        {
            _playButtonText.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            _playButtonText.transform.parent.gameObject.SetActive(true);
        }
    }

    public void RedeemInvite()
    {
        CampaignSessionManager.RedeemInvite(_joinIDInput.text
            , LoginSceneCampaignJoiner.JoinCampaignAndTransitionToBuildScene
            , WebLink.OnFailure);
    }

    public void PlayButton()
    {
        LoginSceneCampaignJoiner.JoinCampaignAndTransitionToBuildScene(_campaignPanel.Selected);
    }
}

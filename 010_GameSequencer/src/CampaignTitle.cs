/*
 * Shows a campaign's alias in either the owner title or the standard title, depending on IsOwner.
 * Only one of the two is active, and both text fields get the alias.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CampaignTitle : MonoBehaviour
{
    [SerializeField] private GameObject _ownerTitle;
    [SerializeField] private TMP_Text _ownerTitleText;
    [SerializeField] private GameObject _standardTitle;
    [SerializeField] private TMP_Text _standardTitleText;

    public void UpdateTitle(CampaignInfo info)
    {
        var isOwner = info.IsOwner;
        _ownerTitle.SetActive(isOwner);
        _standardTitle.SetActive(!isOwner);
        _ownerTitleText.text = info.Alias;
        _standardTitleText.text = info.Alias;
    }
}

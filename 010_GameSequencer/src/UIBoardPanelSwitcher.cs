/*
 * Shows either the GM board panel or the player board panel, following the local client's GM mode
 * while enabled.
 */
using UnityEngine;

public class UIBoardPanelSwitcher : MonoBehaviour
{
    [SerializeField] private GameObject _gmBoardPanel;
    [SerializeField] private GameObject _playerBoardPanel;
    
    private void OnEnable()
    {   
        // Unsubscribing first keeps a repeated enable from adding the handler twice, and the
        // direct call syncs both panels with the current mode.
        LocalClient.OnIsGmStatusChange -= OnIsGmStatusChanged;
        LocalClient.OnIsGmStatusChange += OnIsGmStatusChanged;
        OnIsGmStatusChanged(LocalClient.IsInGmMode);
    }

    private void OnDisable()
    {
        LocalClient.OnIsGmStatusChange -= OnIsGmStatusChanged;
    }

    private void OnIsGmStatusChanged(bool isInGmMode)
    {
        _gmBoardPanel.SetActive(isInGmMode);
        _playerBoardPanel.SetActive(!isInGmMode);
    }
}

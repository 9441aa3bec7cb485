/*
 * Switches between world-panel menus and hides the menu switcher from players who cannot GM,
 * sending them back to the first menu when they lose that right.
 */
using Bounce.Unmanaged;
using UnityEngine;
using UnityEngine.Assertions;

public class WorldPanelUI : MonoBehaviour
{
    [SerializeField, Header("Referecnes")] private UI_SwitchButtonGroup toggleGroup = null;
    
    [SerializeField] private GameObject[] toggleMenus = null;

    private void OnEnable()
    {
        // Each enable resets both the switch group and the shown menu to index 0.
        toggleGroup.SetIndexWithoutNotify(0);
        ShowMenu(0);
        toggleGroup.gameObject.SetActive(LocalPlayer.Rights.CanGm);
        LocalPlayer.OnRightsUpdated -= OnRightsChanged;
        LocalPlayer.OnRightsUpdated += OnRightsChanged;
    }

    private void OnRightsChanged()
    {
        // Losing GM rights falls back to menu 0, the only one reachable without the switcher.
        if (!LocalPlayer.Rights.CanGm)
        {
            ShowMenu(0);
        }
        toggleGroup.gameObject.SetActive(LocalPlayer.Rights.CanGm);
    }

    private void OnDisable()
    {
        LocalPlayer.OnRightsUpdated -= OnRightsChanged;
    }

    public void ShowMenu(int index)
    {
        // Exactly the menu at index is active; an out-of-range index hides all of them.
        for (var i = 0; i < toggleMenus.Length; i++)
        {
            if (i == index)
            {
                toggleMenus[i].SetActive(true);
                continue;
            }
            toggleMenus[i].SetActive(false);
        }
    }
}

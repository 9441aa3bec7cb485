/*
 * Runs the keybinding settings panel. On enable it arranges every child list and then the overall
 * list, and it arranges them again each time a rebind is reported. On disable it unsubscribes and
 * saves the bindings if the controller manager exists. Resetting first shows a confirmation
 * message, and only the OK action resets each child keybinding.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

public class PanelKeybinding : MonoBehaviour
{
    [Header("Text")] [SerializeField] private LocalizedString msg_ResetToDefault;
    [SerializeField] private LocalizedString msg_ResetDescription;
    [SerializeField] private LocalizedString msg_Cancel;
    [SerializeField] private LocalizedString msg_Ok;

    [SerializeField] private UI_List overallList;

    /// <summary>
    /// Filled once in Awake, so lists added as children later are not arranged by ArrangeAll.
    /// </summary>
    private UI_List[] _allUILists;

    private void Awake()
    {
        _allUILists = GetComponentsInChildren<UI_List>();
    }

    private void OnDisable()
    {
        ControllerManager.OnInputRebind -= ControllerManagerOnOnInputRebind;
        if (ControllerManager.HasInstance)
            ControllerManager.SaveKeyBindings();
    }

    public void ResetAllToDefault()
    {
        SystemMessage.SendSystemMessage(msg_ResetToDefault, msg_ResetDescription, msg_Ok, () =>
        {
            foreach (var elem in GetComponentsInChildren<UIKeybinding>())
                elem.ResetToDefault();
        }, msg_Cancel, () => { });
    }

    private void ArrangeAll()
    {
        for (var i = 0; i < _allUILists.Length; i++) _allUILists[i].Arrange();

        overallList.Arrange();
    }

    private void OnEnable()
    {
        ArrangeAll();
        // Removing before adding keeps a single subscription even when OnEnable runs many times.
        ControllerManager.OnInputRebind -= ControllerManagerOnOnInputRebind;
        ControllerManager.OnInputRebind += ControllerManagerOnOnInputRebind;
    }

    private void ControllerManagerOnOnInputRebind(InputAction obj)
    {
        ArrangeAll();
    }
}

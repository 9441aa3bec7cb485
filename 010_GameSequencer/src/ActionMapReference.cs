using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Used to manage which input to use.
/// </summary>
[System.Serializable]
public class ActionMapReference
{
    /// <summary>
    /// Looked up by name on every access, so both must match the names in the input asset.
    /// </summary>
    [SerializeField] private string actionName;
    [SerializeField] private string inputMap;

    /// <summary>
    /// Get the action you want from the Action map you chose.
    /// </summary>
    public InputAction Action { get { return ControllerManager.GameInput.asset.FindActionMap(inputMap).FindAction(actionName); } }

    /// <summary>
    /// Get the displayname/binding of this action.
    /// </summary>
    public string ActionString
    {
        get
        {
            // Only the first binding (index 0) is shown. A null action gives an empty string.
            return Action?.GetBindingDisplayString(0, InputBinding.DisplayStringOptions.DontIncludeInteractions) ?? "";
        }
    }
}

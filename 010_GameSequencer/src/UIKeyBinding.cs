/*
 * Shows one input action's name and current binding in a settings row, and lets the player rebind
 * it by clicking. A click starts an interactive rebind through the Unity Input System; for a
 * composite action it walks through each part in order by calling PerformInteractiveRebind again
 * from the completion callback. The action stays disabled while a rebind runs and is re-enabled on
 * completion or cancel, and _rebindOperation holds the one active operation so clicks during a
 * rebind are ignored. After each change UpdateKeyName refreshes the label, resizes the row to fit,
 * and passes the action to ControllerManager.
 */
using System;
using System.Linq;
using Bounce.ManagedCollections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.InputSystem.Controls;
using KeyCode = UnityEngine.KeyCode;


public class UIKeybinding : UIMonoBehaviour
{
    [Serializable]
    public class OnStringChange : UnityEvent<string>
    {
        
    }
    
    [Header("References")]
    
    [SerializeField]
    private TextMeshProUGUI bindingNameText;
    
    [SerializeField]
    private TextMeshProUGUI keyNameText;
    
    [SerializeField]
    private UIListItemClickEvents click;
        
    [Header("Controls")]

    [SerializeField]
    private LocalizedString inputName;
    
    [SerializeField]
    private ActionMapReference actionReference;
    
    [SerializeField]
    private bool excludeMouse;
    
    private InputActionRebindingExtensions.RebindingOperation _rebindOperation;

    private void Awake()
    {
        // Routes row clicks to ClickCallback, which starts a rebind.
        click.SetupClick(0, ClickCallback);
    }

    private void ClickCallback(UIListItemClickEvents obj)
    {
        // A click while a rebind is already running is ignored, so the operation is not restarted.
        if (_rebindOperation != null && _rebindOperation.started)
        {
            return;
        }
        StartInteractiveRebind();
    }

    private void OnEnable()
    {
        if (ControllerManager.HasInstance)
        {
            // Sets the label once the localized string loads asynchronously; StringChanged then
            // keeps it current when the locale changes.
            inputName.GetLocalizedString().Completed += handle =>
            {
                SetBindingNameText(handle.Result);
            };
            // Removing before adding keeps a single subscription when the object is enabled
            // repeatedly.
            inputName.StringChanged -= SetBindingNameText;
            inputName.StringChanged += SetBindingNameText;
            UpdateKeyName();
        }
    }

    private void OnValidate()
    {
        // In the editor, labels the row with the GameObject name.
        SetBindingNameText(gameObject.name);
    }

    private void OnDisable()
    {
        // Cancelling here runs the OnCancel callback, which restores the label and re-enables the
        // action.
        _rebindOperation?.Cancel();
        inputName.StringChanged -= SetBindingNameText;
    }

    private void SetBindingNameText(string value)
    {
        bindingNameText.SetText(value);
    }

    private void UpdateKeyName()
    {
        keyNameText.SetText(ActionString());
        // Forces a mesh rebuild so preferredHeight reflects the new text before it sets the row
        // height.
        keyNameText.ForceMeshUpdate(ignoreActiveState: false);
        
        Vector2 size = Rect.sizeDelta;
        // Height is the text height plus 4 and never below 20; e.g. a preferred height of 30 gives
        // 34, and 12 gives 20.
        size.y = Mathf.Max(20, keyNameText.preferredHeight + 4);
        Rect.sizeDelta = size;
        
        if (actionReference != null)
        {
            ControllerManager.CallInputRebind(actionReference.Action);
        }

    }

    public string ActionString()
    {
        if (actionReference != null)
        {
            // Uses binding index 0, which for a composite action is the composite entry rather
            // than one of its parts.
            return actionReference.Action.GetBindingDisplayString(0, InputBinding.DisplayStringOptions.DontIncludeInteractions);
        }

        return "";
    }

    public void ResetToDefault()
    {
        // Cancel comes first because its callback re-enables the action, so the Disable below must
        // follow it.
        _rebindOperation?.Cancel();
		
        var action = actionReference.Action;
        action.Disable();
        
        if (action.bindings[0].isComposite)
        {
            var firstPartIndex = 1;

            // Composite parts follow the composite from index 1; e.g. bindings [composite, up,
            // down, left, right] clear overrides on 1 through 4 and stop at the end or at the
            // first binding that is not a part.
            for (var i = firstPartIndex; i < action.bindings.Count && action.bindings[i].isPartOfComposite; ++i)
            {
                action.RemoveBindingOverride(i);
            }
        }
        else
        {
            action.RemoveBindingOverride(0);
        }
        
        UpdateKeyName();
        
        action.Enable();
    }

    public void StartInteractiveRebind()
    {
        // Fetch the action from the asset reference
        var action = actionReference.Action;

        // Disable the action before rebinding to ensure no input interferes
        action.Disable();
        
        // Composite actions are rebound part by part, starting at the first part; other actions
        // rebind binding 0 alone.
        if (action.bindings[0].isComposite)
        {
            var firstPartIndex = 1;
            if (firstPartIndex < action.bindings.Count)
            {
                if (action.bindings[firstPartIndex].isPartOfComposite)
                {
                    PerformInteractiveRebind(action, firstPartIndex, true);
                    return;
                }
            }
        }
        else
        {
            PerformInteractiveRebind(action, 0);
        }

    }

    private void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
    {
        
        // Cancel any existing rebind operation
        _rebindOperation?.Cancel();
		// Start an interactive rebind operation
        _rebindOperation = action.PerformInteractiveRebinding(bindingIndex)
            .OnCancel(operation =>
            {
                // The prompt text replaced the key name, so the label is restored before the
                // action is re-enabled.
                UpdateKeyName();
                _rebindOperation?.Dispose();
                _rebindOperation = null;
                click.SelectWithoutNotification(false);
                action.Enable();
            })
            .OnComplete(operation =>
            {
                _rebindOperation?.Dispose();
                _rebindOperation = null;
                
                if (allCompositeParts)
                {
                    // Chains to the next part while it belongs to the composite, and the action
                    // stays disabled until the last part is done; e.g. parts 1 to 4 run as four
                    // operations, and the action is enabled only after part 4.
                    var next = bindingIndex + 1;
                    if (next < action.bindings.Count)
                    {
                        if (action.bindings[next].isPartOfComposite)
                        {
                            PerformInteractiveRebind(action, next, true);
                            return;
                        }
                    }
                    action.Enable();
                    click.SelectWithoutNotification(false);

                    UpdateKeyName();
                }
                else
                {
                    action.Enable();
                    click.SelectWithoutNotification(false);

                    UpdateKeyName();
                }
                _rebindOperation = null;
            })
            .WithCancelingThrough("<Keyboard>/escape");
        
			
			
        if (excludeMouse)
        {
            // Skips any control matching "Mouse" as a candidate binding.
            _rebindOperation = _rebindOperation.WithControlsExcluding("Mouse");
        }

        string compositeText = null;

        // This is where the partial name goes
        if (action.bindings[bindingIndex].isPartOfComposite)
            compositeText = "Binding '" + action.bindings[bindingIndex].name + "'. ";

        // E.g. for a part named up with no expected control type, the prompt reads "Binding 'up'.
        // Waiting for input...".
        var text = !string.IsNullOrEmpty(_rebindOperation.expectedControlType)
            ? $"{compositeText}Waiting for {_rebindOperation.expectedControlType} input..."
            : $"{compositeText}Waiting for input...";

        keyNameText.text = text;

        // Start the rebind operation
        _rebindOperation.Start();
    }

}

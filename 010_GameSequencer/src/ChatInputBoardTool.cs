/*
 * Runs the chat input while this tool is active. Begin opens the shared chat field, hooks its
 * submit event and names the selected creature as the speaker. CallUpdate keeps the field focused
 * and turns Enter releases into submits. Any submit returns to the default tool, and only
 * non-empty text reaches ChatManager. End unhooks the handler and closes the field.
 */
using Bounce.Singletons;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class ChatInputBoardTool : BoardTool
{
    private UIChatInputField _input;
    private Creature _selectedCreature;

    public override bool AllowOpenChatUI => false;
    public override void Back()
    {
        SwitchToOwnDefaultTool();
    }

    public override void Begin()
    {
        if (!GUIManager.HasInstance)
        {
            return;
        }

        _input = GUIManager.Instance.ChatInput;
        if (!_input.IsOpen)
        {
            _input.Open();
            // Removing the handler before adding it means it is attached only once, even if this
            // runs again on the same field.
            _input.OnTextSubmit -= InputOnOnTextSubmit;
            _input.OnTextSubmit += InputOnOnTextSubmit;
        }

        if (CreatureManager.HasInstance)
        {
            if (CreaturePresenter.TryGetAsset(LocalClient.SelectedCreatureId, out var asset))
            {
                _selectedCreature = asset.Creature;
                _input.UpdateSpeaker(_selectedCreature.Name);
            }
        }

        // Makes the first CallUpdate after Begin return early, so a key released in that frame is
        // not read as a submit.
        _skipFrame = true;
    }

    private bool _skipFrame = false;
    
    public override void CallUpdate()
    {
        if (_skipFrame)
        {
            _skipFrame = false;
            return;
        }
        
        if (_input != null )
        {
            if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
            {
                _input.OnSubmitButton();
            }
        }

        // Reselects the field whenever it loses focus. Turning off onFocusSelectAll stops the
        // reselect from highlighting the typed text, which the next keystroke would otherwise
        // replace.
        if (_input != null && !_input.Input.isFocused)
        {
            _input.Input.onFocusSelectAll = false;
            _input.Input.Select();
        }
        
        base.CallUpdate();
    }

    private void InputOnOnTextSubmit(string text)
    {
        if (string.IsNullOrEmpty(text) || !ChatManager.HasInstance)
        {
            Back();
            return;
        }

        // Uses the id of the creature found in Begin, or the local player's id when there was
        // none.
        var dest = _selectedCreature == null ? LocalPlayer.Id.Value : _selectedCreature.CreatureId.Value;
        ChatManager.SendChatMessage(text, dest);

        Back();
    }
    
    public override void End()
    {
        // Cleared before the guard, so no creature carries over to the next Begin, even when there
        // is no GUI.
        _selectedCreature = null;
        if (!GUIManager.HasInstance || _input == null)
        {
            return;
        }

        _input.OnTextSubmit -= InputOnOnTextSubmit;
        _input.Close();
        _input = null;
    }

    private void OnDisable()
    {
        if (_input != null)
        {
            _input.OnTextSubmit -= InputOnOnTextSubmit;
        }
    }
}

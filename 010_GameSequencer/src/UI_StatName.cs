/*
 * Wraps one stat name input. SetName writes without firing change events, and OnEndInput reports
 * to the owning UI_StatNames, which Init must set first.
 */
using TMPro;
using UnityEngine;

public class UI_StatName : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _inputField;

    private UI_StatNames _settingsUi;

    public string Text => _inputField.text;


    public void Init(UI_StatNames settingsUi)
    {
        _settingsUi = settingsUi;
    }

    public void SetName(string name)
    {
        _inputField.SetTextWithoutNotify(name);
    }

    public void OnEndInput(string a)
    {
         _settingsUi.OnStatNameChanged(this);
    }
}

/*
 * Edits one distance unit through a name field and a scale field. It builds a DistanceUnit from
 * the current text and notifies UI_WorldUnits when input ends.
 */
using System.Globalization;
using TMPro;
using UnityEngine;

public class UI_DistanceUnit : MonoBehaviour
{
    [SerializeField]
    private TMP_InputField _nameField;

    [SerializeField]
    private TMP_InputField _scaleField;
    
    private NumberStyles _style = NumberStyles.AllowDecimalPoint; 
    
    private UI_WorldUnits _settingsUi;

    /// <summary>
    /// A blank name falls back to "Tiles" and an unparseable scale to 1. AllowDecimalPoint permits
    /// no sign, so an input like "-2" also gives 1. Parsing uses the current culture, as Set does.
    /// </summary>
    public DistanceUnit Value => new DistanceUnit
    (
       string.IsNullOrWhiteSpace(_nameField.text) ? "Tiles" : _nameField.text,
       double.TryParse
       (
           _scaleField.text,
            _style,
            CultureInfo.CurrentCulture,
            out double scale
       )
       ? (float)scale : 1
    );

    public void Init(UI_WorldUnits ui)
    {
        _settingsUi = ui;   
    }

    public void Set(DistanceUnit unit)
    {
        _nameField.SetTextWithoutNotify(unit.Name);
        _scaleField.SetTextWithoutNotify(unit.NumberPerTile.ToString("0.####", CultureInfo.CurrentCulture));
        
    }

    public void OnEndInput(string a)
    {
        _settingsUi.OnDistanceUnitChanged(this);
    }
}

/*
 * A button component that, on Start, copies its serialized label into the assigned TextMeshPro
 * text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpawnObjectButton : MonoBehaviour
{
    [SerializeField] private string _resource;
    
    [SerializeField] private string _buttonText;
    
    [SerializeField] private Button _button;
    
    [SerializeField] private TextMeshProUGUI _text;
    
    [SerializeField] private bool _requireValidTileSpot = true;

    void Start()
    {
        // The label is skipped when no text component is assigned, so the button still works
        // without one.
        if (_text != null)
        {
            _text.text = _buttonText;
        }
    }

    public void Spawn()
    {
    }
}

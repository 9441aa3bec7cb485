/*
 * Each time it is enabled, rebuilds the text from the first DispalyNumber changelog entries,
 * skipping indices past the end of the list.
 */
using System.Text;
using TMPro;
using UnityEngine;


public class UI_ChangeLogApply : MonoBehaviour
{
    [SerializeField]
    private ChangeLogAsset _asset = default;

    [SerializeField]
    private TextMeshProUGUI _text = default;

    private void OnEnable()
    {
        var builder = new StringBuilder();
        for (int i = 0; i < _asset.DispalyNumber; i++)
        {
            if (_asset.logs.Count > i)
            {
                _asset.logs[i].AddLog(ref builder);
            }
        }

        _text.SetText(builder.ToString());
    }
}

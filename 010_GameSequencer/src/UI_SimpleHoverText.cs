/*
 * Hides the text at Awake and shows it only between OnHoverStart and OnHoverEnd.
 */
using UnityEngine;
using TMPro;

public class UI_SimpleHoverText : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI text;

    public void Awake()
    {
        OnHoverEnd();
    }

    public void OnHoverStart()
    {
        text.gameObject.SetActive(true);
    }
    public void OnHoverEnd()
    {
        text.gameObject.SetActive(false);
    }
}

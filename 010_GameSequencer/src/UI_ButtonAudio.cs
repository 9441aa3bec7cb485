/*
 * Plays the hover audio event when the pointer enters this element and the click audio event when
 * it is clicked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_ButtonAudio : MonoBehaviour, IPointerEnterHandler, IPointerClickHandler
{
    [SerializeField] AudioEvent _onHoverAudioEvent;
    [SerializeField] AudioEvent _onClickAudioEvent;

    public void OnPointerEnter(PointerEventData eventData)
    {
        AudioManager.Play(_onHoverAudioEvent);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.Play(_onClickAudioEvent);
    }
}

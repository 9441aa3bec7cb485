/*
 * Pooled factory item exposing the AudioSource assigned in the inspector.
 */
using UnityEngine;

public class AudioSourceFactoryItem : FactoryItemBehaviour
{
    [SerializeField]
    AudioSource _audioSource;

    public AudioSource AudioSource => _audioSource ;

}

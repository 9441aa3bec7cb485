/*
 * Plays a short bubble burst and sound when the camera enters water, and stops and clears the
 * particles on leaving. It listens to WaterPlane.EnterWaterEvent only while enabled.
 */
using UnityEngine;
using Tweening;

public class WaterCamParticleEffect : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem      particles;

    [SerializeField]
    private AudioEvent          sound_bubbles;

    private Tween               _delayedStop;


    private void OnEnable()
    {
        WaterPlane.EnterWaterEvent -= WaterPlaneOnEnterWaterEvent;
        WaterPlane.EnterWaterEvent += WaterPlaneOnEnterWaterEvent;
    }

    private void WaterPlaneOnEnterWaterEvent(bool value)
    {
        if (value)
        {
            // Cancelling the earlier pending stop keeps a re-entry within 0.5 s from being cut
            // short by the old timer.
            _delayedStop?.Destroy();
            particles.Play();
            _delayedStop = Tween.delayedCall(0.5f, delegate
            {
                particles.Stop();
            });
            
            AudioManager.Play(sound_bubbles, transform.position, 1, 0);
        }
        else
        {
            _delayedStop?.Destroy();
            particles.Stop();
            particles.Clear();
        }
    }

    private void OnDisable()
    {
        _delayedStop?.Destroy();
        
        WaterPlane.EnterWaterEvent -= WaterPlaneOnEnterWaterEvent;
    }
}

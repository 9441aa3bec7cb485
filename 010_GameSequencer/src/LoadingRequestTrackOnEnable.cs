/*
 * Starts this clip on the overlay manager's music player, with its fade-in, each time the object
 * is enabled.
 */
using UnityEngine;

public class LoadingRequestTrackOnEnable : MonoBehaviour {
	[SerializeField] private AudioClip _clip;
	[SerializeField] private float _fadeIn = 0.5f;

	private void OnEnable() {
		LoadingOverlayManager.PlayPersistantAudio(_clip, _fadeIn);
	}
}

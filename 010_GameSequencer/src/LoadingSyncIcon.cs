/*
 * Fades a sync indicator in or out at 2 alpha units per second, so a full fade takes half a
 * second. Show sets the message and activates the object; Hide only reverses the fade.
 */
using UnityEngine;
using TMPro;

public class LoadingSyncIcon : MonoBehaviour {
	[SerializeField, Header("Canvas")] private Canvas _canvas;
	[SerializeField] private CanvasGroup _canvasGroup;
	[SerializeField, Header("Icon")] private TextMeshProUGUI _syncText;
	private bool _showIcon = true;

	private float _alpha = 0f;

	public void ShowLoadingSync(string message = "syncing...") {
		_syncText.text = message;
		_canvas.enabled = true;
		gameObject.SetActive(true);
		_showIcon = true;
	}

	public void HideLoadingSync() {
		_showIcon = false;
	}

	private void Awake() {
		_canvasGroup.alpha = 0f;
		// Update never runs while the object is inactive, so only ShowLoadingSync brings it back.
		gameObject.SetActive(false);
	}

	private void Update() {
		if(_showIcon) {
			_alpha += Time.deltaTime * 2f;
		} else {
			_alpha -= Time.deltaTime * 2f;
		}
		_alpha = Mathf.Clamp01(_alpha);
		_canvasGroup.alpha = _alpha;
		// Turns the canvas and object off once the fade-out ends.
		if(_alpha <= 0f) {
			_canvas.enabled = false;
			gameObject.SetActive(false);
		}
	}

}

/*
 * Animates a light's spot angle and intensity each frame by reading two curves at game time and
 * mapping each result between its min and max; a Light must be on the same object.
 */
using UnityEngine;

public class SpotlightFlicker : MonoBehaviour {
	private Light _light;
	[SerializeField, Header("Spot Angle Anim")] private AnimationCurve _angleCurve;
	[SerializeField] private float _angleMin;
	[SerializeField] private float _angleMax;

	[SerializeField, Header("Intensity Anim")] private AnimationCurve _intensityCurve;
	[SerializeField] private float _intensityMin;
	[SerializeField] private float _intensityMax;


	private void Awake() {
		_light = GetComponent<Light>();
	}

	// Update is called once per frame
	void Update() {
		// The unclamped lerp extrapolates curve values outside 0..1; a curve value of 1.5 with min
		// 20 and max 40 gives 50.
		_light.spotAngle = Mathf.LerpUnclamped(_angleMin, _angleMax, _angleCurve.Evaluate(Time.time));
		_light.intensity = Mathf.LerpUnclamped(_intensityMin, _intensityMax, _intensityCurve.Evaluate(Time.time));
	}
}

/*
 * Numeric-keypad controls for frame pacing while debugging. Plus and minus step the target frame
 * rate by 5 when LeftShift is up, or the time scale by 0.1 when LeftShift is held. Both values are
 * clamped and then written on every Update; OnGUI shows them next to deltaTime.
 */
using UnityEngine;

public class FramerateDebugger : MonoBehaviour
{
    private int _targetFrameRate = 60;
    private float _timeScale = 1f;

    private void Update()
    {
        if (!Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            _targetFrameRate += 5;
        }
        if (!Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            _targetFrameRate -= 5;
        }

        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.KeypadPlus))
        {
            _timeScale += .1f;
        }
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.KeypadMinus))
        {
            _timeScale -= .1f;
        }

        // Clamping after the key checks limits each step: 160 plus 5 gives 165, which goes back to
        // 160, and 0.1 minus 0.1 stays at 0.1.
        _targetFrameRate = Mathf.Clamp(_targetFrameRate, 5, 160);
        _timeScale = Mathf.Clamp(_timeScale, .1f, 4f);

        // Both values are written every frame, so any value that other code sets for them is
        // replaced while this component runs.
        Application.targetFrameRate = _targetFrameRate;
        Time.timeScale = _timeScale;
    }
    private void OnGUI()
    {
        GUILayout.Label("FRAMERATE DEBUGGER");
        GUILayout.Label("Tagret FrameRate : " + _targetFrameRate);
        GUILayout.Label("DeltaTime : " + Time.deltaTime);
        GUILayout.Label("TimeScale : " + Time.timeScale);
    }
}

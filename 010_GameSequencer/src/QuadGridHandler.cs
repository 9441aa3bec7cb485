/*
 * Fades a grid quad in and out at a given position. ShowGrid must be called every frame the grid
 * should stay up, because LateUpdate clears the request after each frame.
 */
using UnityEngine;

public class QuadGridHandler : MonoBehaviour
{
    [SerializeField]
    private AnimationCurve _fadeCurve = new AnimationCurve();
    [SerializeField]
    private AnimationCurve _offsetCurve = new AnimationCurve();
    [SerializeField]
    private AnimationCurve _offsetCurveOut = new AnimationCurve();
    
    [SerializeField]
    private float _timeMultiplier = 1.0f;
    [SerializeField]
    private float _timeMultiplierOut = 1.0f;

    [SerializeField]
    private float heightOffset = 0.05f;

    private Material _instanceMat;
    private bool _showGrid;
    private Transform t;
    private GameObject go;
    private Vector3 _lastPos;
    private float _alphaTime;
    
    public void ShowGrid(Vector3 pos)
    {
        _lastPos = pos;
        go.SetActive(true);
        _showGrid = true;
    }

    void Awake()
    {
        Renderer r = GetComponent<Renderer>();
        _instanceMat = r.sharedMaterial;
        t = transform;
        go = gameObject;
    }

    void LateUpdate()
    {
        // _alphaTime runs from 0 to 1; with a multiplier of 1 a full fade takes one second each
        // way, and the two offset curves lift the quad above _lastPos while it fades.
        _alphaTime += _showGrid ? Time.deltaTime * _timeMultiplier : -(Time.deltaTime * _timeMultiplierOut);
        _alphaTime = Mathf.Clamp01(_alphaTime);

        if (_showGrid)
        {
            t.localPosition = _lastPos + Vector3.up * (heightOffset + _offsetCurve.Evaluate(_alphaTime));
        }
        else
        {
            t.localPosition = _lastPos + Vector3.up * (heightOffset + _offsetCurveOut.Evaluate(_alphaTime));
        }

        // Writes to the shared material, so every renderer using it gets this alpha.
        _instanceMat.SetFloat("_Alpha", _fadeCurve.Evaluate(_alphaTime));

        // Once fully faded out, the object is deactivated, which stops LateUpdate until ShowGrid
        // reactivates it.
        if (_alphaTime == 0)
        {
            go.SetActive(false);
        }

        _showGrid = false;
    }
}

/*
 * Shows a marker hint that scales in when Init is called, then scales out and destroys itself once
 * KeepAlive stops being called. Init, and each KeepAlive during the scale-up, sets a deadline four
 * frames ahead. On that frame Update switches to the down curve, starting from the current size.
 * Update also hides the visual while the GM overlay is on.
 */
using System;
using UnityEngine;
using Unity.Mathematics;

class MarkerHintBase : MonoBehaviour
{
    [SerializeField] private float _scaleTimeScale = 8.0f;
    [SerializeField] GameObject _visual;
    [SerializeField] private AnimationCurve _scaleUpCurve;
    [SerializeField] private AnimationCurve _scaleDownCurve;

    private enum ScaleDirection
    {
        Up,
        Down
    }

    public MarkerGuid Id { get; private set; }
    
    private Transform _transform;
    
    private float _scaleAnimStartTime;
    
    private float _scaleStartSize;
    
    private ScaleDirection _scaleDirection;

    private const int KEEP_ALIVE_FRAME_COUNT = 4;
    
    private int _spinDownFrame;
    private bool _lastGmOverlayState;

    private void Awake()
    {
        _transform = transform;
        // Starts at zero scale so nothing shows before the up curve drives it.
        _transform.localScale = Vector3.zero;
    }

    public void Init(MarkerGuid id)
    {
        Id = id;
        gameObject.SetActive(true);

        _spinDownFrame = Time.frameCount + KEEP_ALIVE_FRAME_COUNT;
        
        _scaleAnimStartTime  = Time.time;
        _scaleDirection      = ScaleDirection.Up;
    }

    public void Update()
    {
        // Curve time runs _scaleTimeScale times faster than real time: with 8, 0.25 s after the
        // start evaluates the curve at 2.
        float time = (Time.time - _scaleAnimStartTime) * _scaleTimeScale;
        switch (_scaleDirection)
        {
            case ScaleDirection.Up:
            {
                float evaluate = _scaleUpCurve.Evaluate(time);
                _transform.localScale = new float3(evaluate);
            
                // Switches only on the exact deadline frame, which KeepAlive keeps pushing ahead.
                if (Time.frameCount != _spinDownFrame)
                    break;

                _scaleDirection = ScaleDirection.Down;
                _scaleAnimStartTime = Time.time;
                // The down curve is multiplied by this size, so shrinking continues from where
                // growth stopped.
                _scaleStartSize = _transform.localScale.x;

                break;
            }
            case ScaleDirection.Down:
            {
                float size = _scaleDownCurve.Evaluate(time) * _scaleStartSize;
                _transform.localScale = new float3(size);

                // E.g. a curve value of 0.01 times a start size of 0.5 gives 0.005, so the object
                // is destroyed.
                if (size < 0.01f)
                {
                    Destroy(gameObject);
                }

                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (GmOverlayManager.IsEnabled != _lastGmOverlayState)
        {
            // Flipping the cached flag only on a change avoids calling SetActive every frame; the
            // visual is inactive while the overlay is enabled.
            _lastGmOverlayState = !_lastGmOverlayState;
            _visual.SetActive(!_lastGmOverlayState);
        }
    }

    public void KeepAlive()
    {
        // Has no effect once shrinking has begun, so a fading hint is not revived.
        if (_scaleDirection == ScaleDirection.Up)
        {
            _spinDownFrame = Time.frameCount + KEEP_ALIVE_FRAME_COUNT;
        }
    }
}

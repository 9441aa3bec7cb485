/*
 * A pooled screen text that rises from a world point or a moving target, fades along a curve and
 * returns itself to the pool after three seconds.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(StayAtWorldPosition))]
public class UIFloatingTextFactoryItem : FactoryItemBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _text;
    [SerializeField]
    private float _movementSpeed;
    [SerializeField]
    private AnimationCurve _alphaCurve;

    private float _showTime = 3f;

    private Vector2 _offset;
    private Vector3 _position;
    private Transform _targetTransform;
    private float _timer;
    private StayAtWorldPosition _stay;

    void Awake()
    {
        _stay = GetComponent<StayAtWorldPosition>();
    }

    protected override void OnHire()
    {
        _timer = 0;
    }

    /// <summary>
    /// Without a target, position is an absolute world point; with one, it is an offset from the
    /// target's position.
    /// </summary>
    public void Setup(Vector3 position, Transform targetTransform, string message)
    {
        _showTime = 3f;
        _timer = 0;
        _offset = Vector2.zero;
        _position = position;
        _targetTransform = targetTransform;
        _stay.SetStayWorldPosition(position, _offset);
        _text.text = message;
        gameObject.SetActive(true);
    }

    private void Update()
    {
        if (_targetTransform != null)
            _stay.SetStayWorldPosition(_targetTransform.position + _position, _offset);
        else
            _stay.SetStayWorldPosition(_position, _offset);
        _timer += Time.deltaTime;
        
        // Past three seconds the item goes back to the pool.
        if (_timer > _showTime)
        {
            Finish();
        }

        // The upward drift lives in the screen offset, which grows by _movementSpeed per second.
        _offset.y += Time.deltaTime * _movementSpeed;

        // The curve is read on normalised time, so 1.5 s of 3 reads it at 0.5.
        _text.alpha = _alphaCurve.Evaluate(Mathf.InverseLerp(0,_showTime,_timer));
    }

   /// <summary>
   /// Target and position are cleared so a reused item does not follow the old target.
   /// </summary>
   private void Finish()
    {
        _targetTransform = null;
        _position = Vector3.zero;
        ForceReturnToFactory();
    }
    
}

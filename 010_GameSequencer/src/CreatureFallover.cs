using UnityEngine;
using Random = UnityEngine.Random;

public class CreatureFallover : MonoBehaviour
{
    private enum RotDir
    {
        Forward,
        Right,
        Up
    }

    [SerializeField] private CreatureBoardAsset _boardAsset;
    [SerializeField] private AnimationCurve rotationCurve;
    [SerializeField] private AnimationCurve heightCurve;
    [SerializeField] private AnimationCurve rotationGetUpCurve;
    [SerializeField] private AnimationCurve heightGetUpCurve;

    private float _timer = 0f;

    private bool _getup = false;

    private Bounds creatureBounds => _boardAsset.CreatureBounds;

    private Vector3 _startLocalPosition = Vector3.zero;
    private Quaternion _startLocalRotation = Quaternion.identity;

    private void Awake()
    {
        _startLocalPosition = transform.localPosition;
        _startLocalRotation = transform.localRotation;
        SetupTransform();
    }

    public void Setup()
    {
        _startLocalPosition = transform.localPosition;
        _startLocalRotation = transform.localRotation;
        SetupTransform();
    }

    private void SetupTransform()
    {
        // Overwrites the values captured from the transform in Awake and Setup, so every fall
        // starts from this fixed local pose.
        _startLocalPosition = new Vector3(0f, 0f, -1.277f);
        _startLocalRotation = Quaternion.Euler(3.41f, 90f, 90f);
    }

    private void LateUpdate()
    {
    }

    public void Fall(float transition, bool getup)
    {
        _getup = getup;
        Vector3 size = creatureBounds.size;

        // Picks the fall from the bounds shape: a long z with x above y falls backwards, x larger
        // than the others flips over, otherwise the creature falls sideways.
        if (size.x > size.z)
        {
            if (size.z > size.y)
            {
                Flipover(transition);
            }
            else
            {
                FallBackwards(transition);
            }
            return;
        }

        if (size.x > size.y)
        {
            Flipover(transition);
            return;
        }

        FallSideways(transition);
    }

    private void FallBackwards(float transition)
    {
        FallAmount(transition, RotDir.Right, 90f, creatureBounds.size.z * 0.5f, _getup);
    }

    private void FallSideways(float transition)
    {
        FallAmount(transition, RotDir.Forward, 90f, creatureBounds.size.x * 0.5f, _getup);
    }

    private void Flipover(float transition)
    {
        // Flipover uses 179 rather than 180 degrees, keeping the end of the rotation on one side.
        FallAmount(transition, RotDir.Right, 179f, creatureBounds.size.y * 0.5f + creatureBounds.center.y, _getup);
    }

    private void FallAmount(float value, RotDir rotDir, float fallAngle, float heightOffset, bool getup)
    {
        Transform t = transform;
        // Negative transition values are treated as 0.
        value = Mathf.Max(value, 0f);

        // Resets the pose every call, so the result depends only on `value` and not on earlier
        // frames.
        t.localPosition = _startLocalPosition;
        t.localRotation = _startLocalRotation;

        Vector3 axis = rotDir switch
        {
            RotDir.Forward => t.forward,
            RotDir.Right => t.right,
            RotDir.Up => t.up,
            _ => t.forward
        };

        Vector3 point = transform.TransformPoint(creatureBounds.center);
        // Taken before the rotation so the bounds-centre offset can be restored on the lifted z
        // afterwards.
        float zDiff = creatureBounds.center.z - t.localPosition.z;

        float value2 = Mathf.LerpUnclamped(0f, fallAngle, rotationCurve.Evaluate(value));

        if (getup)
        {
            value2 = Mathf.LerpUnclamped(fallAngle, 0f, rotationGetUpCurve.Evaluate(value));
        }

        transform.RotateAround(point, axis, value2);

        Vector3 localPosition = t.localPosition;

        // Adds a fixed 0.08 clearance above the computed resting height.
        heightOffset += 0.08f;

        if (getup)
        {
            localPosition.z = creatureBounds.center.z - zDiff + Mathf.LerpUnclamped(heightOffset, 0f, heightGetUpCurve.Evaluate(value));
        }
        else
        {
            localPosition.z = creatureBounds.center.z - zDiff + Mathf.LerpUnclamped(0f, heightOffset, heightCurve.Evaluate(value));
        }

        transform.localPosition = localPosition;
    }

}

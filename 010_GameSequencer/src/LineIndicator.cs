using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Joins neighbouring points (0 to 1, 1 to 2, ...) with a line piece each, following the points
/// every frame. A piece is a copy of the line prefab set at the first point, facing the second and
/// stretched on z to their distance. ShakeLines gives the pieces a short wobble that dies away.
/// </summary>
public class LineIndicator : MonoBehaviour
{
    [SerializeField] private Transform _linePrefab;
    [SerializeField] private float _shakeDuration = 0.4f;
    [SerializeField] private float _shakeAmount = 0.3f;

    private Transform[] _points;
    private Transform[] _lines = new Transform[0];
    private float _shakeTimer;

    public void SetTransformPoints(Transform[] points)
    {
        _points = points;
        for (var i = 0; i < _lines.Length; i++)
        {
            Destroy(_lines[i].gameObject);
        }
        _lines = new Transform[math.max(points.Length - 1, 0)];
        for (var i = 0; i < _lines.Length; i++)
        {
            _lines[i] = Instantiate(_linePrefab, transform);
        }
    }

    public void ShakeLines()
    {
        _shakeTimer = _shakeDuration;
    }

    private void LateUpdate()
    {
        if (_points == null)
        {
            return;
        }
        _shakeTimer = math.max(_shakeTimer - Time.deltaTime, 0f);
        // 1 at the start of a shake, 0 at rest.
        var shake = _shakeDuration > 0f ? _shakeTimer / _shakeDuration : 0f;
        var width = 1f + math.sin(shake * 40f) * _shakeAmount * shake;
        for (var i = 0; i < _lines.Length; i++)
        {
            Vector3 start = _points[i].position;
            Vector3 end = _points[i + 1].position;
            var line = _lines[i];
            line.position = start;
            line.LookAt(end);
            line.localScale = new Vector3(width, width, Vector3.Distance(start, end));
        }
    }
}

/*
 * Editable axis-aligned box. The object sits at the box's minimum corner and scales _volume to the
 * box's size. It also draws a border, sizes a collider and places one handle per face. A drag
 * moves the dragged face to where the cursor ray meets a plane through that face's handle, and
 * reports the result through OnValueChangedCallback. EndValueChanged refreshes the handle
 * colliders and fires OnValueChangedEndCallback. Setup replaces the bounds from outside and
 * enforces a minimum size.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class TaleVolume : MonoBehaviour
{
    public Action<Bounds> OnValueChangedCallback;
    public Action<Bounds> OnValueChangedEndCallback;

    [Header("Clamp Values")]
    [SerializeField]
    private int3 _clampValues = new int3(16, 16, 16);

    private bool _canEdit;
    [SerializeField]
    private bool _editableFromStart = false;
    [SerializeField]
    private Bounds _bounds;
    [SerializeField]
    private Transform _volume;
    [SerializeField]
    private Transform[] _gizmoQuads;
    [SerializeField]
    private BounceBoxCollider _boxCollider;

    /// <summary>
    /// Outward face normals in the order +x, +y, +z, -x, -y, -z. Handle i of _gizmoQuads goes on
    /// the face at entry i here, and entry i of _quadAxsis names that face's axis (0 x, 1 y, 2 z).
    /// </summary>
    Vector3[] _quadDir = { new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1), new Vector3(-1, 0, 0), new Vector3(0, -1, 0), new Vector3(0, 0, -1) };
    int[] _quadAxsis = { 0, 1, 2, 0, 1, 2 };

    #region Public Functions

    private Indicators.BoundPainter _boundPainter;
    /// <summary>
    /// Creates the painter on first use, parents it at this object's origin and draws it. The field
    /// is set before UpdateBoundVisuals runs, so that call's own use of this property gets the new
    /// painter instead of building another.
    /// </summary>
    private Indicators.BoundPainter BoundPainter
    {
        get
        {
            if (_boundPainter == null)
            {
                _boundPainter = Indicators.GetDrawBounds(out var boundPainterObject);
                boundPainterObject.transform.SetParent(this.transform, false);
                boundPainterObject.transform.localPosition = Vector3.zero;
                UpdateBoundVisuals();
            }
            return _boundPainter;
        }
    }

    private void Awake()
    {
        SetEditable(_editableFromStart);
    }

    /// <summary>
    /// Shows or hides every face handle; the box itself is unchanged.
    /// </summary>
    public void SetEditable(bool value)
    {
        if (value)
        {
            for (int i = 0; i < _gizmoQuads.Length; i++)
            {
                _gizmoQuads[i].gameObject.SetActive(true);
            }
        }
        else
        {
            for (int i = 0; i < _gizmoQuads.Length; i++)
            {
                _gizmoQuads[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sides under 0.11 are raised to 0.11 around the same center, so a zero-width side centered at
    /// 1 spans 0.945 to 1.055.
    /// </summary>
    public void Setup(Bounds bound, bool enableEdit = true)
    {
        _bounds = EnforceMinSizeForBounds(bound);
        SetEditable(enableEdit);
        UpdateBoundVisuals();
    }

    #endregion

    #region Private Functions

    public void OnDrag(int index)
    {
        MoveAlongAxisToCursor(index);
        UpdateBoundVisuals();
    }

    /// <summary>
    /// Recomputes every visual from _bounds, so call it after any change to the bounds.
    /// </summary>
    private void UpdateBoundVisuals()
    {
        ApplyBoundsToGraphics();
        UpdateQuadPos();
        SetBorder();
        UpdateColliderBounds();
    }

    private void UpdateColliderBounds()
    {
        // The object sits at the min corner, so the local center is half the size: min (2,0,2) and
        // size (4,2,4) give a local center of (2,1,2).
        _boxCollider.Center = _bounds.extents;
        _boxCollider.Size = _bounds.size;
    }

    private void SetBorder()
    {
        // Same local-space box as the collider, drawn without rotation.
        var bounds = new Bounds(_bounds.extents, _bounds.size);
        BoundPainter.SetBounds(bounds, quaternion.identity, false);
        BoundPainter.DrawBound();
    }

    private void ApplyBoundsToGraphics()
    {
        transform.position = _bounds.min;
        _volume.localScale = _bounds.size;
    }

    private void UpdateQuadPos()
    {
        for (int i = 0; i < _gizmoQuads.Length; i++)
        {
            // Each handle faces into the box.
            _gizmoQuads[i].forward = -_quadDir[i];
            var dir = _quadDir[i];
            // DirToPos maps a normal component of -1, 0 or 1 to 0, 0.5 or 1 times the size, which
            // centers the handle on its face. For +x with size (4,2,6), the handle sits at
            // (4,1,3).
            _gizmoQuads[i].localPosition = new Vector3(DirToPos(dir.x) * _bounds.size.x, DirToPos(dir.y) * _bounds.size.y, DirToPos(dir.z) * _bounds.size.z);
            // Handles shrink with the face they sit on but never grow past 1: a +x handle on a box
            // sized (4,0.5,3) gets min(1, min(0.5,3)) = 0.5.
            var someScale = Mathf.Min(1f, GetScaleOnAxis(_quadAxsis[i]));
            _gizmoQuads[i].GetComponent<InGameGUIButton>().SetActualScale(someScale);
        }
    }

    /// <summary>
    /// Returns the smaller of the two sizes that span the face perpendicular to the given axis; any
    /// other axis value gives 1.
    /// </summary>
    private float GetScaleOnAxis(int axis)
    {
        switch (axis)
        {
            case 0: //x
                return Mathf.Min(_bounds.size.y, _bounds.size.z);
            case 1: //y
                return Mathf.Min(_bounds.size.z, _bounds.size.x);
            case 2: //z
                return Mathf.Min(_bounds.size.y, _bounds.size.x);
            default:
                return 1;
        }
    }

    private void MoveAlongAxisToCursor(int index)
    {
        // Create bounds based on current
        var min = _bounds.min;
        var max = _bounds.max;

        var dir = _quadDir[index];
        var axis = _quadAxsis[index];

        // The plane's normal is the camera's backward direction with the drag axis removed. The
        // plane therefore contains the drag axis and passes through the handle, and the cursor
        // ray's hit on it gives the new face coordinate.
        var c = -CameraController.GetCamera().transform.forward;
        c[axis] = 0;
        c.Normalize();
        var plane = new Plane(-c, _gizmoQuads[index].transform.position);
        var ray = CameraController.GetCameraRay();
        // If the ray misses the plane, nothing changes and no callback fires.
        if (plane.Raycast(ray, out var dist))
        {
            var hitPoint = ray.GetPoint(dist);
            if (dir[axis] > 0)
            {
                max[axis] = hitPoint[axis];
                // A positive face moves max between min and min plus the clamp. With min.x 2,
                // clamp 16 and a hit at x 25, max.x becomes 18; a hit at x 0 gives max.x 2, a
                // zero-thick side.
                max[axis] = Mathf.Clamp(max[axis], min[axis], min[axis] + _clampValues[axis]);
            }
            else
            {
                min[axis] = hitPoint[axis];
                // A negative face mirrors this, keeping min between max minus the clamp and max.
                min[axis] = Mathf.Clamp(min[axis], max[axis] - _clampValues[axis], max[axis]);
            }

            var newBounds = new Bounds(min, Vector3.zero);
            newBounds.Encapsulate(max);

            // The new box is kept only if DataModel.HideVolume.ClampBounds returns it unchanged;
            // otherwise the previous bounds stay.
            if (ValidBounds(newBounds))
            {
                _bounds = newBounds;
            }
            // Fires after every plane hit with the current bounds, even when the new box was
            // rejected.
            OnValueChangedCallback?.Invoke(_bounds);
        }
    }

    /// <summary>
    /// Ends a drag: redraws, calls ApplyScaleToColliders on each handle's InGameGUIButton and
    /// reports the final bounds.
    /// </summary>
    public void EndValueChanged()
    {
        UpdateBoundVisuals();
        for (int i = 0; i < _gizmoQuads.Length; i++)
        {
            _gizmoQuads[i].GetComponent<InGameGUIButton>().ApplyScaleToColliders();
        }
        OnValueChangedEndCallback?.Invoke(_bounds);
    }

    private Bounds EnforceMinSizeForBounds(Bounds bound)
    {
        return new Bounds(bound.center, new Vector3(Mathf.Max(0.11f, bound.size.x), Mathf.Max(0.11f, bound.size.y), Mathf.Max(0.11f, bound.size.z)));
    }

    private static float DirToPos(float dir) => dir < 0f ? 0f : dir == 0f ? 0.5f : 1f;
    private static bool ValidBounds(Bounds src) => DataModel.HideVolume.ClampBounds(src).Equals(src);
    #endregion

}

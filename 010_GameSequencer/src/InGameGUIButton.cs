/*
 * Scales a button between its normal and hover sizes every frame, both multiplied by an overall
 * scale factor, and reacts only to hover events for button ID 0.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class InGameGUIButton : MonoBehaviour
{
    [SerializeField] private Vector3 _hoverScale;
    [SerializeField] private Vector3 _normalScale;
    [SerializeField] private List<BounceCollider> colliders = new List<BounceCollider>();

    private float _actualScale = 1f;
    private bool _isHovering;
    

    private void LateUpdate()
    {
        // A lerp factor of exactly 0 or 1 snaps instead of animating, e.g. _actualScale 2 with
        // hover (1.2,1.2,1.2) gives (2.4,2.4,2.4).
        transform.localScale = Vector3.Lerp(_actualScale * _normalScale, _actualScale * _hoverScale, _isHovering ? 1 : 0);
    }

    public void OnHoverEnter(int buttonID)
    {
        if (buttonID == 0)
        {
            _isHovering = true;
        }
    }
    
    public void OnHoverExit(int buttonID)
    {
        if (buttonID == 0)
        {
            _isHovering = false;
        }
    }

    public void SetActualScale(float scale)
    {
        _actualScale = scale;
    }

    public void ApplyScaleToColliders()
    {
        // Sets a uniform scale without the normal or hover vectors and then asks each collider to
        // rebuild; the next LateUpdate applies the hover-based scale again.
        transform.localScale = new Vector3(_actualScale, _actualScale, _actualScale);
        for (int i = 0; i < colliders.Count; i++)
        {
            colliders[i].RequestColliderRebuild();
        }
    }
}

/*
 * Registers the object with the GM overlay manager while it is enabled, and unregisters it when
 * disabled. The renderers and material used for the highlight come from an IGmOverlayHighlightable
 * on the same GameObject if there is one, otherwise from serialized fields. The hidden material is
 * used when that asset reports itself as not visible.
 */
using UnityEngine;

// ReSharper disable CheckNamespace

/// <summary>
/// Adds an object to the list to be rendered in the highlight mask.
/// </summary>
public class GmOverlayObjHighlight : MonoBehaviour
{
    [SerializeField]
    private Renderer[] _renderers = new Renderer[0];

    [SerializeField]
    private Material _drawMaterial;

    [SerializeField]
    private Material _hiddenMaterial;

    private IGmOverlayHighlightable _boardAsset;

    /// <summary>
    /// Registration is skipped if no manager exists yet, and the object is not added again later.
    /// Start still fetches the highlightable component.
    /// </summary>
    private void OnEnable()
    {
        if (GmOverlayManager.HasInstance)
        {
            GmOverlayManager.Instance.Add(this);
            _boardAsset = GetComponent<IGmOverlayHighlightable>();
        }
    }

    private void Start()
    {
        _boardAsset = GetComponent<IGmOverlayHighlightable>();
    }
    
    private void OnDisable()
    {
        if (GmOverlayManager.HasInstance)
        {
            GmOverlayManager.Instance.Remove(this);
        }
    }

    /// <summary>
    /// When a highlightable component exists, its renderers replace the serialized array entirely.
    /// </summary>
    public Renderer[] GetRenderers()
    {
        if (_boardAsset != null)
        {
            return _boardAsset?.Renderers;
        }

        return _renderers;
    }

    public Material GetDrawMaterial()
    {
        if (_boardAsset != null)
        {
            return !_boardAsset.IsVisible ? _hiddenMaterial : _drawMaterial;
        }

        return _drawMaterial;
    }

    private void OnWillRenderObject()
    {
    }
}

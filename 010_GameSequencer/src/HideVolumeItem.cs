/*
 * Keeps an editable hide volume in sync with a TaleVolume gizmo. Setup hooks two callbacks on the
 * gizmo. During a drag only WipBounds changes; when the drag ends, the bounds are committed into a
 * new HideVolume whose Version is raised by one. ChangeInternalState also replaces the record with
 * a bumped Version but keeps its bounds.
 */
using DataModel;
using UnityEngine;

public class HideVolumeItem : FactoryItemBehaviour
{
    public Bounds WipBounds { get; private set; }
    public HideVolume HideVolume => _hideVolume;

    [SerializeField]
    private TaleVolume _taleVolume;

    private HideVolume        _hideVolume;

    public void Setup(HideVolume hideVolume, bool isVolumeVisible)
    {
        _hideVolume = hideVolume;
        // WipBounds starts from the clamped bounds, while the gizmo below is given the unclamped
        // bounds.
        WipBounds = HideVolume.ClampBounds(hideVolume.Bounds);
        _taleVolume.Setup(_hideVolume.Bounds, false);
        
        // Removing the handler before adding it keeps a single handler when Setup runs again on
        // the same item.
        _taleVolume.OnValueChangedEndCallback -= OnValueBoundsEnd;
        _taleVolume.OnValueChangedEndCallback += OnValueBoundsEnd;
        
        _taleVolume.OnValueChangedCallback    -= OnLiveBoundsChange;
        _taleVolume.OnValueChangedCallback    += OnLiveBoundsChange;

        VisibilityChange(isVolumeVisible);
    }

    public void ChangeVolume(HideVolume volume)
    {
        _hideVolume = volume;
        _taleVolume.Setup(volume.Bounds, false);
    }

    public void ChangeInternalState(byte state)
    {
        _hideVolume = new HideVolume(_hideVolume.Id, _hideVolume.Bounds, state, _hideVolume.Version + 1);
    }
    
    private void OnLiveBoundsChange(Bounds bound)
    {
        WipBounds = bound;
    }

    private void OnValueBoundsEnd(Bounds bound)
    {
        WipBounds = bound;
        _hideVolume = new HideVolume(_hideVolume.Id, WipBounds, _hideVolume.State, _hideVolume.Version + 1);
    }

    public void CanEdit(bool newState)
    {
        _taleVolume.SetEditable(newState);
    }

    public void VisibilityChange(bool visibility)
    {
        _taleVolume.gameObject.SetActive(visibility);
    }
}

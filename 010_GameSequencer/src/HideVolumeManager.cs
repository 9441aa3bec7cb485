/*
 * Mirrors the board's hide volumes as pooled scene objects and controls whether they are shown.
 * Add, remove and state edits are sent to the board, and the On* handlers create, recycle or
 * update a HideVolumeItem for each volume id. A static visibility flag and a static event reach
 * every active item at once. Live-edit helpers pass straight to the current board and return false
 * when there is none.
 */
using Bounce.Singletons;
using DataModel;
using static BrSerialize;
using UnityEngine;
using System;
using System.Collections.Generic;
using Unity.Mathematics;
using Bounce.Unmanaged;
using Bounce.Mathematics;
using UnityEngine.Rendering;

public class HideVolumeManager : SimpleSingletonBehaviour<HideVolumeManager>, IHideVolumePresentation
{
    /// <summary>
    /// Maps each hide volume id to the pooled item that represents it, so each volume has at most
    /// one item.
    /// </summary>
    private Dictionary<NGuid, HideVolumeItem> _lookup = new Dictionary<NGuid, HideVolumeItem>();

    static bool _volumeVisibility = false;
    public static void SetVolumeVisbility(bool visible)
    {
        // The event fires only when the value actually changes, so repeated calls with the same
        // value do nothing.
        if (_volumeVisibility != visible)
        {
            _volumeVisibility = visible;
            OnVolumeVisibilityChange?.Invoke(visible);
        }
    }

    [SerializeField] HideVolumeItem _prefab;

    [SerializeField] Transform _poolParent;
    [SerializeField] Transform _rootParent;

    private SpawnFactory<HideVolumeItem> _hideVolumeFactory;


    protected override void OnSetupInternals()
    {
        _tileVisitor = default;
        // Items are hired from and returned to this pool instead of being created and destroyed.
        _hideVolumeFactory = new SpawnFactory<HideVolumeItem>(_prefab, _rootParent, 20, false, _poolParent);
    }

    [SerializeField] Material _highlightMaterial;

    /// <summary>
    /// Static, so it outlives any single manager instance. Items must unsubscribe before they go
    /// back to the pool.
    /// </summary>
    private static event Action<bool> OnVolumeVisibilityChange;
    TileVisitor _tileVisitor;
    CommandBuffer _highlightCommandBuffer;

    protected override void OnInstanceDestroy()
    {
        // The command buffer is detached only if one exists and the camera controller is still
        // around to remove it from.
        if (_highlightCommandBuffer != null && CameraController.HasInstance)
        {
            _highlightCommandBuffer.ClearRenderTarget(true, false, UnityEngine.Color.gray);
            CameraController.GetCamera().RemoveCommandBuffer(CameraEvent.BeforeGBuffer, _highlightCommandBuffer);
            _highlightCommandBuffer = null;
        }
    }


    public void ClearAll()
    {
        foreach (var item in _lookup)
        {
            var val = item.Value;
            // Unsubscribes each item before returning it, so pooled items stop reacting to
            // visibility changes.
            OnVolumeVisibilityChange -= val.VisibilityChange;
            _hideVolumeFactory.ReturnItem(val);
        }
        _lookup.Clear();
    }

    public void AddHideVolume(HideVolume volume)
    {
        BoardSessionManager.Board.AddHideVolume(volume);
    }

    public void RemoveHideVolume(HideVolume volume)
    {
        BoardSessionManager.Board.RemoveHideVolume(volume.Id);
    }

    public void SetHideVolumeState(HideVolume volume)
    {
        BoardSessionManager.Board.SetHideVolumeState(volume);
    }

    public void OnHideVolumeAdded(HideVolume volume)
    {
        if (!_lookup.ContainsKey(volume.Id))
        {
            var item = _hideVolumeFactory.HireItem();
            // New items start with the current global visibility rather than waiting for the next
            // change.
            item.Setup(volume, _volumeVisibility);
            // Removing first keeps a reused pooled item from ending up subscribed twice.
            OnVolumeVisibilityChange -= item.VisibilityChange;
            OnVolumeVisibilityChange += item.VisibilityChange;
            _lookup.Add(volume.Id, item);
        }
    }

    public void OnHideVolumeRemoved(HideVolume volume)
    {
        if (_lookup.ContainsKey(volume.Id))
        {
           _lookup[volume.Id].ForceReturnToFactory();
            _lookup.Remove(volume.Id);
        }
    }

    public void OnHideVolumeStateChanged(HideVolume volume)
    {
        if (_lookup.TryGetValue(volume.Id, out var item))
        {
            // Gives the existing item the new volume data. Volumes without an item are ignored.
            _lookup[volume.Id].ChangeVolume(volume);
        }
    }



    #region Live Editing

    public static bool PutHideVolumeInLiveEditMode(NGuid hideVolumeId)
    {
        // With no board loaded, every live-edit call returns false.
        var board = BoardSessionManager.Board; if (board == null) return false;

        return board.PutHideVolumeInLiveEditMode(hideVolumeId);
    }

    public static bool UpdateBoundsOfHideVolumeInLiveEditMode(Bounds newBounds)
    {
        var board = BoardSessionManager.Board; if (board == null) return false;

        return board.UpdateBoundsOfHideVolumeInLiveEditMode(newBounds);
    }

    public static bool ReturnLiveHideVolume()
    {
        var board = BoardSessionManager.Board; if (board == null) return false;

        return board.ReturnLiveHideVolume();
    }

    struct TileVisitor : SubAssetRendererVisitor
    {
        /// <summary>
        /// Draws only sub-assets whose shader state has DropInDirectionIsIn set. The bounds are not
        /// checked.
        /// </summary>
        public bool ShouldBeDrawn(ref UnityEngine.Bounds a, ref ShaderState shaderState)
        {
            return shaderState.DropInDirectionIsIn;
        }
    }
    #endregion //Live Editing
}

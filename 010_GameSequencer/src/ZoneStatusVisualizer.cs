/*
 * Draws the bounds of board zones near the camera each frame, for debugging zone sync state. The
 * zone list is allocated once with persistent memory, reused every frame, and disposed when the
 * singleton instance is destroyed.
 */
using System;
using Unity.Collections;
using UnityEngine;
using Bounce.Unmanaged;
using Bounce.Singletons;

public class ZoneStatusVisualizer : SimpleSingletonBehaviour<ZoneStatusVisualizer>
{
    /// <summary>
    /// Horizontal and vertical search distances around the camera; the inspector limits them to 8
    /// through 160.
    /// </summary>
    [SerializeField, Range(8f, 160f)] private float _xzRange = 64f;
    [SerializeField, Range(8f, 160f)] private float _yRange = 64f;

    private BoardSyncManager _syncMgr;
    private NativeList<BoardSyncManager.ZoneStatus> _zones;

    protected override void OnSetupInternals()
    {
        _zones = new NativeList<BoardSyncManager.ZoneStatus>(100, Allocator.Persistent);
    }

    protected override void OnInstanceSetup()
    {
        _syncMgr = BoardSyncManager.Instance;
    }

    protected override void OnInstanceDestroy()
    {
        _zones.Dispose();
    }

    private void Update()
    {
        // Cleared before each fetch so zones from the previous frame are not drawn again.
        _zones.Clear();
        _syncMgr.FetchBoundsAndStateOfNearbyZones(CameraController.Position, _xzRange, _yRange, ref _zones);

        int count = _zones.Length;

        for (int i = 0; i < count; i++)
        {
            ref var zone = ref _zones.ElementReadOnlyRef(i);

            // The loop index is passed as the indicator id, giving each zone drawn this frame its
            // own slot.
            Indicators.DrawBounds(zone.Bounds, Quaternion.identity, i);  
        }
    }
}

/*
 * Extension methods that read what a physics hit or box overlap struck. Each method appears once
 * for BouncePhysics.HitInfo and once for BouncePhysics.BoxOverlapInfo. The GetTarget pair is the
 * base: it takes the kind, raw pointer and body from UnsafeGetTarget, and wraps the pointer as a
 * DataModel.PlaceableRef only for board objects. The other helpers switch on that kind: a
 * placeable for BoardObject, a BouncePhysicsBody for GlobalObject, and default or null otherwise.
 * The shader-state helpers pass the pieces to a private overload that looks the state up per kind.
 */
using Unity.Mathematics;

/// Collection of convience extension methods for TaleSpire PHysics data 
public static class TsPhysicsExtensions
{
    #region Public Functions

    /// Did this hit a pickable target
    public static bool GetDidHitPickable(this BouncePhysics.HitInfo hit)
    {
        // Board objects and global objects count as pickable; every other kind does not.
        var kind = hit.GetTarget();
        return kind == BouncePhysics.TargetKind.BoardObject || kind == BouncePhysics.TargetKind.GlobalObject;
    }
    public static bool GetDidHitPickable(this BouncePhysics.BoxOverlapInfo hit)
    {
        var kind = hit.GetTarget();
        return kind == BouncePhysics.TargetKind.BoardObject || kind == BouncePhysics.TargetKind.GlobalObject;
    }

    /// The world position of the hit target
    public static float3 GetTargetPosition(this BouncePhysics.HitInfo hit)
    {
        // Board objects report the min corner of their selection bounds, not the center; global
        // objects report the body's position.
        var targetKind = hit.GetTarget(out var placeableRef, out var physBody);
        switch (targetKind)
        {
            case BouncePhysics.TargetKind.BoardObject:
                return placeableRef.SelectionBounds.min;
            case BouncePhysics.TargetKind.GlobalObject:
                return physBody.Position;
            default:
                // Other kinds return a zero float3, which is also a valid position, so check
                // HasTarget or the kind first when zero matters.
                return default;
        }
    }

    /// The world position of the hit target
    public static float3 GetTargetPosition(this BouncePhysics.BoxOverlapInfo hit)
    {
        // Same switch as the HitInfo overload, for box overlaps.
        var targetKind = hit.GetTarget(out var placeableRef, out var physBody);
        switch (targetKind)
        {
            case BouncePhysics.TargetKind.BoardObject:
                return placeableRef.SelectionBounds.min;
            case BouncePhysics.TargetKind.GlobalObject:
                return physBody.Position;
            default:
                return default;
        }
    }

    /// Is the target of this hit visible
    public static bool GetTargetIsVisible(this BouncePhysics.HitInfo hit)
    {
        // DropInDirectionIsIn is read only when the shader state is valid; otherwise the target
        // reads as not visible.
        var shaderState = hit.GetShaderState();
        if (shaderState.IsValid)
        {
            return shaderState.State.DropInDirectionIsIn;
        }
        return false;
    }
    public static bool GetTargetIsVisible(this BouncePhysics.BoxOverlapInfo hit)
    {
        var shaderState = hit.GetShaderState();
        if (shaderState.IsValid)
        {
            return shaderState.State.DropInDirectionIsIn;
        }
        return false;
    }

    /// Get the shader state for the target
    public static DataModel.ShaderStateRef GetShaderState(this BouncePhysics.HitInfo hit)
    {
        var kind = hit.GetTarget(out var placeableRef, out var physBody);
        return GetShaderState(kind, placeableRef, physBody);
    }
    /// <summary>
    /// Both overloads resolve the kind first and hand the placeable and body to the private
    /// overload below.
    /// </summary>
    public static DataModel.ShaderStateRef GetShaderState(this BouncePhysics.BoxOverlapInfo hit)
    {
        var kind = hit.GetTarget(out var placeableRef, out var physBody);
        return GetShaderState(kind, placeableRef, physBody);
    }

    /// Does this hit have a target
    public static bool HasTarget(this BouncePhysics.HitInfo hit)
    {
        // A board-object hit always counts as a target; a global-object hit counts only when its
        // body is non-null.
        var kind = hit.GetTarget(out _, out var physBody);
        switch (kind)
        {
            case BouncePhysics.TargetKind.BoardObject:
                return true;
            case BouncePhysics.TargetKind.GlobalObject:
                return physBody != null;
            default:
                return false;
        }
    }
    public static bool HasTarget(this BouncePhysics.BoxOverlapInfo hit)
    {
        var kind = hit.GetTarget(out _, out var physBody);
        switch (kind)
        {
            case BouncePhysics.TargetKind.BoardObject:
                return true;
            case BouncePhysics.TargetKind.GlobalObject:
                return physBody != null;
            default:
                return false;
        }
    }

    /// Gets the target of the hit info as a placeable ref out param
    public static unsafe BouncePhysics.TargetKind GetTarget(this BouncePhysics.HitInfo hit, out DataModel.PlaceableRef placeableRef,
        out BouncePhysicsBody picked)
    {
        // UnsafeGetTarget returns an untyped pointer. It is cast to DataModel.Placeable* and
        // wrapped only when the kind is BoardObject, so for other kinds placeableRef is default
        // while picked keeps whatever UnsafeGetTarget set.
        var targetKind = hit.UnsafeGetTarget(out var target, out picked);
        placeableRef = targetKind == BouncePhysics.TargetKind.BoardObject
            ? new DataModel.PlaceableRef((DataModel.Placeable*)target)
            : default;
        return targetKind;
    }
    public static unsafe BouncePhysics.TargetKind GetTarget(this BouncePhysics.BoxOverlapInfo hit, out DataModel.PlaceableRef placeableRef,
        out BouncePhysicsBody picked)
    {
        var targetKind = hit.UnsafeGetTarget(out var target, out picked);
        placeableRef = targetKind == BouncePhysics.TargetKind.BoardObject
            ? new DataModel.PlaceableRef((DataModel.Placeable*)target)
            : default;
        return targetKind;
    }

    /// Attempts to gets the hit target as a body, returns null if not possible
    public static BouncePhysicsBody GetTargetAsGameObject(this BouncePhysics.HitInfo hit)
    {
        // Returns null for any kind other than GlobalObject, even when a body was set.
        var kind = hit.GetTarget(out _, out var body);
        return kind == BouncePhysics.TargetKind.GlobalObject ? body : null;
    }
    public static BouncePhysicsBody GetTargetAsGameObject(this BouncePhysics.BoxOverlapInfo hit)
    {
        var kind = hit.GetTarget(out _, out var body);
        return kind == BouncePhysics.TargetKind.GlobalObject ? body : null;
    }

    /// Attempts to gets the hit target as a placeable, returns default if not possible
    public static DataModel.PlaceableRef GetTargetAsPlaceable(this BouncePhysics.HitInfo hit)
    {
        var kind = hit.GetTarget(out var placeable, out _);
        return kind == BouncePhysics.TargetKind.BoardObject ? placeable : default;
    }
    public static DataModel.PlaceableRef GetTargetAsPlaceable(this BouncePhysics.BoxOverlapInfo hit)
    {
        var kind = hit.GetTarget(out var placeable, out _);
        return kind == BouncePhysics.TargetKind.BoardObject ? placeable : default;
    }

    /// Attempts to gets the hit target as a body, returns if this has succeded
    public static bool TryGetTargetAsGameObject(this BouncePhysics.HitInfo hit, out BouncePhysicsBody body)
    {
        // On success, body holds what GetTarget wrote; on failure it is forced to null whatever
        // GetTarget wrote.
        if (hit.GetTarget(out _, out body) == BouncePhysics.TargetKind.GlobalObject)
        {
            return true;
        }
        body = null;
        return false;
    }
    public static bool TryGetTargetAsGameObject(this BouncePhysics.BoxOverlapInfo hit, out BouncePhysicsBody body)
    {
        if (hit.GetTarget(out _, out body) == BouncePhysics.TargetKind.GlobalObject)
        {
            return true;
        }
        body = null;
        return false;
    }

    /// Attempts to gets the hit target as a placeable, returns if this has succeded
    public static bool TryGetTargetAsPlaceable(this BouncePhysics.HitInfo hit, out DataModel.PlaceableRef placeableRef)
    {
        // Same pattern for placeables: default on failure, which for non-board kinds matches what
        // GetTarget already wrote.
        if (hit.GetTarget(out placeableRef, out _) == BouncePhysics.TargetKind.BoardObject)
        {
            return true;
        }
        placeableRef = default;
        return false;
    }
    public static bool TryGetTargetAsPlaceable(this BouncePhysics.BoxOverlapInfo hit, out DataModel.PlaceableRef placeableRef)
    {
        if (hit.GetTarget(out placeableRef, out _) == BouncePhysics.TargetKind.BoardObject)
        {
            return true;
        }
        placeableRef = default;
        return false;
    }
    #endregion

    #region Private Functions
    private static DataModel.ShaderStateRef GetShaderState(BouncePhysics.TargetKind kind, DataModel.PlaceableRef placeableRef, BouncePhysicsBody physBody)
    {
        switch (kind)
        {
            case BouncePhysics.TargetKind.BoardObject:
                // Board objects look their state up by ShaderStateId in the current board
                // presentation's ShaderStateManager.
                return BoardSessionManager.BoardPresentation.ShaderStateManager.GetStateRefForId(placeableRef.ShaderStateId);
            case BouncePhysics.TargetKind.GlobalObject:
                // A global object has a state only when its body's POI is a CreatureBoardAsset
                // whose TryGetShaderState succeeds. Otherwise, and for every other kind, default
                // is returned.
                return (physBody.POI is CreatureBoardAsset creatureBoardAsset)
                    && creatureBoardAsset.TryGetShaderState(out var shaderState)
                    ? shaderState
                    : default;
            default:
                return default;
        }
    }
    #endregion
}

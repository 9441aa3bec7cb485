/*
 * Represents a copied selection being placed in the scene. Spawn builds a root object, records the
 * copy's combined bounds and where its origin sits relative to their bottom center, and creates
 * the renderer. Update keeps the renderer aligned so that the transform marks the bottom center.
 * The snap methods rotate the stored origin offset by the current angle index and round it, and
 * Paste hands that snapped origin and the angle to the board.
 */
using System;
using DataModel;
using Unity.Mathematics;
using UnityEngine;

public class Slab
	: MonoBehaviour
	, IDisposable
{
	public static Slab Spawn( Copied copied )
	{
		var root = new GameObject( "SlabRoot" );
		var slab = root.AddComponent<Slab>( );
		var rawBounds = copied.RoughBoundsInfo.CombinedBounds;
		slab._rawBounds = rawBounds;
		var bottomOfFirstAssetRelativeToCenterOfAllAssets = new float3( rawBounds.center.x, rawBounds.min.y, rawBounds.center.z );
		// This is the offset from the bottom center of the combined bounds to the copy's origin.
		// It is kept unrotated and rotated by the current angle when snapping.
		slab._posOfFirstAssetRelativeToBottomCenter = copied.RoughBoundsInfo.Origin - bottomOfFirstAssetRelativeToCenterOfAllAssets;
		slab._hasTiles = copied.RoughBoundsInfo.HasTiles;
		slab.Transform = slab.transform;
		slab.IsCommitted = copied.IsCommitted;

		if( !slab.IsCommitted )
			copied.OnCommitted += slab.OnCommitted;

		slab._renderer = DataModel.SlabRenderer.Spawn( copied );
		return slab;
	}

	private void Update( )
	{
		if( _renderer != null )
		{
			var componentPosition = ( float3 )Transform.position;
			// Rotating the bounds center and dropping it to the bounds' bottom makes the transform
			// position the slab's bottom center; the renderer root is offset by this amount.
			var bottomCenter = math.mul( AssetMath.DecodeAngleToQuaternion( _angleI ), _rawBounds.center );
			bottomCenter.y = _rawBounds.min.y;
			var rootPosition = componentPosition - bottomCenter;
			_renderer.UpdateTransform( rootPosition, Transform.rotation ).Complete( );
		}
	}

	public float3 CalculateSnapOffset( )
	{
		CalculateCommonSnapInfo( out var rotatedLocalOffset, out var rotatedWorldOffset, out var offsetToSnappedPosition );

		DebugExtension.DebugWireSphere( offsetToSnappedPosition, Color.yellow, 0.03f, 0, true );
		return offsetToSnappedPosition - rotatedWorldOffset;
	}

	public Bounds CalculateSnappedBounds( )
	{
		var bounds = _rawBounds.size;
		var snappedCenter = ( ( float3 )Transform.position ) + new float3( 0, bounds.y * 0.5f, 0 ) + CalculateSnapOffset( );
		return new Bounds( snappedCenter, bounds );
	}

	public void Paste( )
	{
		CalculateCommonSnapInfo( out _, out _, out var offsetToSnappedPosition );
		BoardSessionManager.Board.PasteCopied( offsetToSnappedPosition, _angleI, 0ul );
	}

	public void Rotate90( )
	{
		// The angle index stays in 0–23, and adding 6 goes with the transform's 90° turn; for
		// example, 18 becomes 0.
		_angleI = ( byte )( ( _angleI + 6 ) % 24 );
		Transform.RotateAround( Transform.position, transform.up, 90f );
	}

	private void CalculateCommonSnapInfo( out float3 rotatedLocalOffsetOfFirstAsset, out float3 rotatedWorldOffsetOfFirstAsset, out float3 rotatedAndSnappedOffsetOfFirstAsset )
	{
		var position = ( float3 )Transform.position;
		var rotation = AssetMath.DecodeAngleToQuaternion( _angleI );
		rotatedLocalOffsetOfFirstAsset = math.mul( rotation, _posOfFirstAssetRelativeToBottomCenter );
		rotatedWorldOffsetOfFirstAsset = position + rotatedLocalOffsetOfFirstAsset;
		// With tiles, x and z round to whole units and y rounds to quarters: y 1.37 becomes 5.48,
		// rounds to 5, then 1.25. Otherwise the position snaps to hundredths.
		rotatedAndSnappedOffsetOfFirstAsset = _hasTiles ? math.round( rotatedWorldOffsetOfFirstAsset * TILE_SNAP_MULTIPLIER ) / TILE_SNAP_MULTIPLIER
		                                                : AssetMath.SnapPosToNearestHundredth( rotatedWorldOffsetOfFirstAsset );
	}

	public void Dispose( )
	{
		_renderer.Dispose( );
		Destroy( gameObject );
	}

	public bool IsCommitted { get; private set; }
	private byte _angleI;
	public Transform Transform;

	public Quaternion Rotation => AssetMath.DecodeAngleToQuaternion( _angleI );
	private static readonly float3 TILE_SNAP_MULTIPLIER = new float3( 1, 4, 1 );

	private SlabRenderer _renderer;
	private Bounds _rawBounds;
	private float3 _posOfFirstAssetRelativeToBottomCenter;
	private bool _hasTiles;

	private void OnCommitted( )
	{
		IsCommitted = true;
	}
}

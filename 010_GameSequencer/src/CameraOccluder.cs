/*
 * Fades out scenery and flags creatures that fall inside a box collider around the camera, so they
 * do not block the view. Each Update, CameraTriggerOccluder takes the collider's world bounds,
 * stretches them to include a small box under the camera, and passes them to two visitors.
 * CTTileOccluder flips a placeable's drop-in animation when its footing enters or leaves the
 * bounds. CTCreatureOccluder sets a per-creature flag and reports only real changes. The previous
 * frame's bounds are kept so placeables that have just left the volume are visited again.
 */
using DataModel;
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using Bounce.Mathematics;
using Bounce.Singletons;
using static Unity.Mathematics.math;
using Random = UnityEngine.Random;
using static CameraController;
using static GlobalShaderData;

/// <summary>
/// Value-type visitor whose bounds and shader time are fixed at construction. A new one is built
/// for each frame.
/// </summary>
internal struct CTTileOccluder : PlacableVisitor<CTTileOccluder>
{
    private Bounds _bounds;
    private float _time;

    public CTTileOccluder(Bounds bounds)
    {
        _time = ShaderTime;
        _bounds = bounds;
    }

    /// <summary>
    /// The time argument is ignored in favour of the time captured at construction. The test uses
    /// the bottom centre of the selection bounds, so the object's footing decides whether it is
    /// occluded.
    /// </summary>
    public void Visit(in PlaceableLayout placeableLayout, in Placeable placeable, ref ShaderState shaderState,float time)
    {
        var bottomCenter = placeable.SelectionBounds.BottomCenter();
        var isInside = _bounds.Contains(bottomCenter);
        // A matching flag means the state is stale: an object inside that is still dropping in is
        // animated out, and an object outside that is dropped out is animated back in.
        if (shaderState.DropInDirectionIsIn == isInside)
        {
            ShaderState.DropInDirection dropInDirection = isInside ? ShaderState.DropInDirection.Out : ShaderState.DropInDirection.In;
            ShaderState.UpdateDropInState(ref shaderState, _time, ShaderState.DropInAnimationKind.Animate, dropInDirection);
        }
    }

    void PlacableVisitor<CTTileOccluder>.Visit(in PlaceableLayout placeableLayout, in Placeable placeable, ref ShaderState shaderState,float time)
    {
        Visit(in placeableLayout, in placeable, ref shaderState,time);
    }
}

public sealed class CTCreatureOccluder : ICreatureVisibilityVisitor
{
    private Bounds _newBounds;

    /// <summary>
    /// Returns true only when the flag actually changes.
    /// </summary>
    public bool Visit(float3 position, ref ShaderState shaderState)
    {
        var inside = _newBounds.Contains(position);
        if (shaderState.InsideTileOccluder != inside)
        {
            shaderState.InsideTileOccluder = inside;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The bounds must be stored before the visit, because Visit reads them for every creature.
    /// </summary>
    public void Run(Bounds newBounds)
    {
        _newBounds = newBounds;
        CreatureManager.VisitAllCreatureLocations(this);
    }
}

public class CameraTriggerOccluder :MonoBehaviour
{
    private BoxCollider _col;

    private CTCreatureOccluder _creatureUpdater;
    private Bounds _oldBoardBounds;

    /// <summary>
    /// The collider's local X/Z size from Awake, which SetToDefaultSize restores.
    /// </summary>
    private float2 _defaultSize = Unity.Mathematics.float2.zero;

	[SerializeField] private int recorded;

	[SerializeField] private SerializableCollisionQueryFilter _heightSearchMask;
	private const float _SEARCH_LENGHT = 500f;

	private float _height;
	public float Height => _height;

	public Bounds GetWorldBounds()
    {
        return _col.bounds;
    }

    private void Awake()
    {
        _col = GetComponent<BoxCollider>();

        float3 size = _col.size;

        _defaultSize = size.xz;

        _oldBoardBounds = GetWorldBounds();
        _creatureUpdater = new CTCreatureOccluder();
    }

    public void SetActive(bool value)
    {
        _col.enabled = value;
    }

    /// <summary>
    /// The Y size is fixed at 30, whatever height was set before.
    /// </summary>
    public void SetSize(float2 size)
    {
        _col.size = new Vector3(size.x, 30f,size.y);
    }

    public void SetToDefaultSize()
    {
        SetSize(_defaultSize);
    }

    private void Update()
    {
        var newBounds = GetWorldBounds();

        // Only a box wider than 0.1 is extended by a 5x1x5 box at the camera's X/Z, half a unit
        // above the box's bottom.
        if (newBounds.size.x > 0.1f)
        {
            float3 camPosition = CameraController.CameraPosition;
            Bounds cameraBounds = new Bounds(new Vector3(camPosition.x, newBounds.min.y + 0.5f, camPosition.z), new Vector3(5f, 1f, 5f));
            newBounds.Encapsulate(cameraBounds);
	    }

        if(SingletonStateMBehaviour<BoardSessionManager, BoardSessionManager.State>.HasInstance)
        {
            // Visiting the union of the old and new bounds reaches placeables that left the volume
            // this frame, so they can be animated back in. The old bounds only advance while a
            // board session exists.
            var combinedBounds = _oldBoardBounds;
            combinedBounds.Encapsulate(newBounds);

            BoardSessionManager.Instance.VisitAllPresentedAssetsInBounds(combinedBounds, new CTTileOccluder(newBounds));
            _oldBoardBounds = newBounds;
        }

        // Creatures are updated every frame, with or without a board session.
        _creatureUpdater.Run(newBounds);
    }

	public void SetHeight(float height)
	{
		_height = height;
		transform.localPosition = new float3(0, _height, 0);
	}

	/// <summary>
	/// Casts a 0.15-radius sphere upward from 0.4 above pos. A hit at y = 12 returns 11.5. With no
	/// hit, the result is the fixed value 500, not a height relative to pos.
	/// </summary>
	public float FindHeightAtPosition(Vector3 pos)
	{
		pos.y += 0.4f;
		float searchHeight = _SEARCH_LENGHT;
		BouncePhysics.HitInfo hit = default;
		if (BouncePhysics.SphereCast(pos, 0.15f, Vector3.up, out hit, _SEARCH_LENGHT, _heightSearchMask, true))
		{
			searchHeight = hit.point.y - 0.5f;
		}

		return searchHeight;
	}
}

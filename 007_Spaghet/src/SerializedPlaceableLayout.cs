/*
 * Holds a placeable's content id, its asset count, and whether state-machine script state follows;
 * only the count can change after construction.
 */
using UnityEngine;


public struct SerializedPlaceableLayout
{
	public readonly ContentGuid PlaceableId;
	public ushort AssetCount;
	public readonly bool HasStateMachineScriptState;

	public SerializedPlaceableLayout(ContentGuid placeableId, ushort assetCount, bool hasStateMachineScriptState)
	{
		PlaceableId = placeableId;
		AssetCount = assetCount;
		HasStateMachineScriptState = hasStateMachineScriptState;
	}
}

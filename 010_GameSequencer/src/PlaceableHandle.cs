/*
 * Tracks one placed asset on the board. It keeps a raw pointer, a copy of the placeable taken when
 * it was set, and the zone, layout id, shader state and owner needed to look the placeable up
 * again. SetValue fills these from a PlaceableRef through the board, and Clear empties them.
 * TryGetPlaceableRef resolves a fresh ref through the zone each time it is needed. Interact uses
 * that ref to build a map menu from the asset's script state. RequestDelete uses the history ids
 * of the asset to delete it. Equality is by zone, layout id and shader state id.
 */
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Spaghet.Runtime;
using Spaghet.VM;
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;


public sealed class PlaceableHandle : IEquatable<PlaceableHandle>, IInteractable
{
	private unsafe Placeable* _placeablePtr;

	/// <summary>
	/// Snapshot taken in SetValue; Origin, SelectionBounds and Rotation read from it and do not
	/// follow later changes to the live placeable.
	/// </summary>
	private Placeable _cachedPlaceable;

	private Zone _zone;

	private uint _zoneLocalLayoutId;

	private ShaderStateRef _shaderStateRef;

	private DataModel.Client _lastOwner;

	private Bounce.TaleSpire.AssetManagement.PlaceableKind _kind;

	private int _hashCode;

	/// <summary>
	/// Only the pointer is checked, so a handle can still report a value after its placeable is
	/// gone; TryGetPlaceableRef is the live check.
	/// </summary>
	public unsafe bool HasValue => _placeablePtr != null;

	/// <summary>
	/// Unique AssetId
	/// </summary>
	public NGuid BoardAssetId => _boardAssetId;
	private NGuid _boardAssetId;

	public Bounce.TaleSpire.AssetManagement.PlaceableKind Kind => _kind;
	
	/// <summary>
	/// Placeable Data view
	/// </summary>
	public BlobView<Bounce.TaleSpire.AssetManagement.PlaceableData> PlaceableDataView
	{
		get
		{
			// Loaded lazily; if the lookup fails the view stays uncreated and the next read tries
			// again. SetValue resets it so a new asset is fetched.
			if (!_placeableDataView.IsCreated)
			{
				AssetDb.TryGetPlaceableData(_boardAssetId, out _placeableDataView);
			}

			return _placeableDataView;
		}
	}
	private BlobView<Bounce.TaleSpire.AssetManagement.PlaceableData> _placeableDataView;

	public AssetDb.DbEntry DbEntry
	{
		get
		{
			// Refetched when empty or when it belongs to a different asset than the one now held.
			if (_dbEntry == null || _dbEntry.Id != _boardAssetId)
			{
				_dbEntry = AssetDb.GetIndexData(_boardAssetId);
			}

			return _dbEntry;
		}
	}

	/// <summary>
	/// World space origin of this placeable.
	/// </summary>
	public float3 Origin => _cachedPlaceable.WorldOrigin;
	
	/// <summary>
	/// Bounds of the selection geometry contained within this placeable.
	/// </summary>
	public Bounds SelectionBounds => _cachedPlaceable.SelectionBounds;
	private AssetDb.DbEntry _dbEntry;

	/// <summary>
	/// Is this asset in a "ready" state, i.e. available for humans to interact with.
	/// </summary>
	public bool InInteractableState
	{
		get
		{
			// Needs the asset loaded in AssetDb, a resolvable ref, and a ScriptIndex other than
			// -1, the same conditions Interact checks before opening a menu.
			return AssetDb.Placeables.TryGetValue(_boardAssetId, out _) &&
			       TryGetPlaceableRef(out var placeableRef) && placeableRef.Data.ScriptIndex != -1;
		}
	}

	public Quaternion Rotation { get; private set; }

	/// <summary>
	/// Returns false, and also nulls the pointer, for an uncreated ref. It returns false when the
	/// ref points to the same placeable with the same shader state id, since nothing would change.
	/// It returns true for any other ref.
	/// </summary>
	public unsafe bool ValidReplacement(PlaceableRef placeableRef)
	{
		if (!placeableRef.IsCreated)
		{
			_placeablePtr = null;
			return false;
		}

		if ((IntPtr)placeableRef.GetUnsafePtr() == (IntPtr)_placeablePtr && placeableRef.ShaderStateId == _shaderStateRef.Id)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Points the handle at the placeable and caches its data; a ref that the board cannot find in
	/// a loaded zone clears the handle.
	/// </summary>
	public unsafe void SetValue(PlaceableRef placeableRef)
	{
		// TryGetAssetInfo writes straight into the kind, zone, layout id and owner fields through
		// its out parameters.
		if (!placeableRef.IsCreated || !BoardSessionManager.Board.TryGetAssetInfo(placeableRef, out _kind, out _zone, out _zoneLocalLayoutId, out var assetId, out _lastOwner))
		{
			Clear();
			return;
		}

		_placeablePtr = placeableRef.GetUnsafePtr();
		_cachedPlaceable = placeableRef.Data;
		_shaderStateRef = BoardSessionManager.BoardPresentation.ShaderStateManager.GetStateRefForId(placeableRef.ShaderStateId);
		_boardAssetId = assetId;
		// The hash comes from the asset id alone, so handles for different placements of the same
		// asset share a hash code.
		_hashCode = assetId.GetHashCode();
		_placeableDataView = default(BlobView<Bounce.TaleSpire.AssetManagement.PlaceableData>);
		_dbEntry = null;
		Rotation = AssetMath.DecodeAngleToQuaternion(_cachedPlaceable.Rotation);
	}

	/// <summary>
	/// HasValue turns false through the null pointer; the zone, layout id, owner and hash fields
	/// keep their last values.
	/// </summary>
	public unsafe void Clear()
	{
		_placeablePtr = null;
		_kind = 0;
		_cachedPlaceable = default(Placeable);
		_shaderStateRef = default(ShaderStateRef);
		_placeableDataView = default(BlobView<Bounce.TaleSpire.AssetManagement.PlaceableData>);
		_boardAssetId = default;

		Rotation = Quaternion.identity;
		_dbEntry = null;
	}

	public unsafe bool TryGetPlaceableRef(out PlaceableRef placeableRef)
	{
		// With no pointer this returns false and a default ref.
		if (_placeablePtr == null)
		{
			placeableRef = default(PlaceableRef);
			return false;
		}

		// Looks the placeable up by owner, layout id and shader state id instead of trusting the
		// stored pointer.
		return _zone.TryGetPlaceableRef(_lastOwner, _zoneLocalLayoutId, _shaderStateRef.Id, out placeableRef);
	}

	public void ApplyHighlight(bool state)
	{
		if (_shaderStateRef.IsValid)
		{
			ref var shaderState = ref _shaderStateRef.RefToState();
			var animationDirection = state ? ShaderState.AdditiveDirection.Out : ShaderState.AdditiveDirection.In; 
			
			// Animates only when the highlight state actually changes and the drop-in direction is
			// In; true animates Out, false animates In.
			if (shaderState.DropInDirectionIsIn && shaderState.IsHighlighted != state)
			{
				ShaderState.UpdateAdditiveState(ref shaderState, GlobalShaderData.ShaderTime, ShaderState.AdditiveAnimationKind.Highlight, animationDirection);
			}
		}
	}

	public void RequestDelete()
	{
		if (!HasValue)
		{
			return;
		}

		Board board = BoardSessionManager.Board;
		// Committed assets are found by history id first; if none are found, the uncommitted
		// layout for the same layout id is tried.
		bool result = _zone.FindHistoryIdsForAsset(_lastOwner, _zoneLocalLayoutId, _shaderStateRef.Id, out var ids);
		if (result)
		{
			DoIt(ids);
		}
		else
		{
			// Let's see if this is an uncommitted layout asset
			bool result2 = _zone.TryGetUncommittedLayout(_zoneLocalLayoutId, out var uncommittedLayout);
			if (result2)
			{
				DoIt(uncommittedLayout.HistoryIds);
			}
			else
			{
				SystemMessage.DisplayInfoText("BUG: Failed to identify tile", 2.5f);
			}
		}

		void DoIt(HistoryIds ids)
		{
			// A GlobalHistoryId of ulong.MaxValue is treated here as uncommitted, and deleting
			// such an asset is refused when another client placed it.
			if (ids.GlobalHistoryId == ulong.MaxValue && _lastOwner != board.LocalClient && !_lastOwner.IsNull)
			{
				throw new Exception("The asset we are looking to delete is uncommited but it seems to have been placed by someone else. This is invalid");
			}
			// The selection uses the cached bounds from SetValue, together with the zone
			// coordinate and owner.
			board.DeleteSingleAsset(new Selection(SelectionBounds, ids), _zone.Coord, _lastOwner);
		}
	}

	public void Interact(Board board, float3 pickPosition)
	{
		if (!HasValue)
		{
			return;
		}
		
		if (AssetDb.Placeables.TryGetValue(_boardAssetId, out var assetBlobSafePtrRef) && 
		    TryGetPlaceableRef(out var placeableRef))
		{
			var scriptIndex = placeableRef.Data.ScriptIndex;
			if (scriptIndex == -1)
			{
				return;
			}
			
			// The script's current execution state code picks which menu to show; a state code
			// past the end of the menu list opens nothing.
			_zone.StateMachineManager.GetInternalState(out var privPlaceables, out _, out _);
			ref var priv = ref privPlaceables.ElementReadOnlyRef(scriptIndex);
			var currentStateId = priv.ExecutionState.ExecutionStateCode;
			var menus = assetBlobSafePtrRef.Value.StateMachineScript.Value.Menus.TakeView();
			if (currentStateId >= menus.Length)
			{
				return;
			}

			DebugExtension.DebugWireSphere(pickPosition, Color.cyan, 0.1f, 2f, true);
			
			ref var currentMenu = ref menus[currentStateId];
			MapMenu m = MapMenuManager.OpenMenu(pickPosition, true);

			int entryCount = currentMenu.Entries.Length;
			var scriptId = priv.ScriptId;
			var instructionIndex = priv.ExecutionState.InstructionIndex;
			
			for (int i = 0; i < entryCount; ++i)
			{
				// j is a per-iteration copy cast to a byte as the menu choice index. msg is built
				// inside the loop, so each item's closure sends its own choice.
				int j = i;
				var msg = LocalMessageToScript.CreateMenuChoice(scriptId, instructionIndex, (byte)j); 
				ref var menuEntry = ref currentMenu.Entries[i];
				
				bool canBypassAsGm = GmRequestManager.CanLocalPlayerPerformActionWithoutGmRequest();
				Debug.Log($"{nameof(canBypassAsGm)}={canBypassAsGm}");
				var guid = _boardAssetId;
				int reqId = menuEntry.GmRequestId;
				// An entry that requires GM approval sends a GM request unless the local player
				// may bypass it. Otherwise the choice goes straight to the zone's script.
				Action<MapMenuItem, object> action = menuEntry.RequiresGmApproval && !canBypassAsGm ? 
										new Action<MapMenuItem, object>((x, y) =>
										{
											Debug.Log($"{nameof(PlaceableHandle)}.{nameof(PlaceableHandle.Interact)}: Sending Gm Request");
											GmRequestManager.SendGmRequest(msg, _zone.Coord, reqId, guid);
										}) : 
										(x, y) =>
										{
											Debug.Log($"{nameof(PlaceableHandle)}.{nameof(PlaceableHandle.Interact)}: Ask Script to perform action");
											_zone.SendScriptMessage(ref msg);
										};
				m.AddItem(
					new MapMenu.ItemArgs
					{
						Action = action,
						Title = menuEntry.Name.ToString(),
						Icon = Icons.GetIconSprite(menuEntry.Icon.ToString() ?? "Open"),
						CloseMenuOnActivate = true
					});
			}
		}
	}

	public override int GetHashCode()
	{
		return _hashCode;
	}

	public bool Equals(PlaceableHandle other)
	{
		if (other != null && _zone == other._zone && _zoneLocalLayoutId == other._zoneLocalLayoutId)
		{
			// An invalid shader state ref counts as id -1 on both sides, so two handles with
			// invalid refs match on zone and layout id alone.
			return (_shaderStateRef.IsValid ? _shaderStateRef.Id : (-1)) == (other._shaderStateRef.IsValid ? other._shaderStateRef.Id : (-1));
		}

		return false;
	}

	public static bool operator ==(PlaceableHandle a, PlaceableHandle b)
	{
		// Reference equality first covers two nulls; after that, a null a is unequal, and Equals
		// returns false for a null b.
		return (object)a == b || ((object)a != null && a.Equals(b));
	}

	public static bool operator !=(PlaceableHandle a, PlaceableHandle b)
	{
		return !(a == b);
	}
}

/*
 * Holds the local client's static identity, GM-mode flag and selected creature, and binds hotkeys
 * for the flashlight and for switching between player and GM mode while enabled. Selecting a
 * creature moves the highlight, updates perception and reports the choice to the board session.
 * SetLocalClientMode pushes the new mode. Switching to Player also disables board building, closes
 * the GM overlay and, if the selected creature is not controllable, moves the selection to the
 * nearest owned creature.
 */
using Bounce.Singletons;
using Bounce.Unmanaged;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Mathematics;

public class LocalClient : SimpleSingletonBehaviour<LocalClient> {
	private static ClientGuid _clientId = ClientGuid.Empty;
	/// <summary>
	/// A random id is created on the first read and reused for the rest of the process; being
	/// static, it outlives any single instance.
	/// </summary>
	public static ClientGuid Id {
		get {
			if(_clientId == ClientGuid.Empty) {
				_clientId = new ClientGuid(new NGuid(System.Guid.NewGuid()));
			}
			return _clientId;
		}
	}

	private static bool _isInGmMode;
	public static bool IsInGmMode {
		get => _isInGmMode;
		// Raises the event on every assignment, even when the value is unchanged.
		set {
			_isInGmMode = value;
			OnIsGmStatusChange?.Invoke(value);
		}
	}

	public static bool IsPartyGm {
		get => PartyManager.PartyGm == Id;
	}
	public static event System.Action<bool> OnIsGmStatusChange;
	private static FlashLight _flashLight;
	public static PhotonPlayer PhotonPlayer;

	static CreatureGuid _selectedCreatureId;
	/// <summary>
	/// Assigning the current id does nothing. Otherwise the old creature is deselected first so its
	/// highlight clears, and an id with no asset, such as default, clears perception. The new id is
	/// reported to the session either way.
	/// </summary>
	public static CreatureGuid SelectedCreatureId {
		get => _selectedCreatureId;
		set {
			if(value != _selectedCreatureId) {

				// Deselect beforehand so highlighting is cleared
				if(CreaturePresenter.TryGetAsset(_selectedCreatureId, out var previousCreatureAsset)) {
					previousCreatureAsset.Creature.Deselect();
				}

				_selectedCreatureId = value;
				if(CreaturePresenter.TryGetAsset(value, out CreatureBoardAsset creatureAsset)) {
					creatureAsset.Creature.Select();
					CreatureManager.UpdatePerception(value, out _);
				} else {
					CreatureManager.ClearPerception();
				}
				BoardSessionManager.PushMostRecentLocallySelectedCreature(value);
			}
		}
	}

	/// <summary>
	/// Drops all subscribers of the static event so handlers do not outlive this instance.
	/// </summary>
	protected override void OnInstanceDestroy() {
		OnIsGmStatusChange = null;
	}

	private void OnEnable() {
		// Removing before adding keeps repeated OnEnable calls from subscribing a handler twice;
		// removing an absent handler is a no-op.
		ControllerManager.UIHotKeyControls.BtnToggleFlashLight.OnButtonUp -= BtnToggleFlashLight;
		ControllerManager.UIHotKeyControls.BtnToggleFlashLight.OnButtonUp += BtnToggleFlashLight;
		ControllerManager.UIHotKeyControls.BtnPlayAsPlayer.OnButtonUp -= BtnPlayAsPlayer;
		ControllerManager.UIHotKeyControls.BtnPlayAsPlayer.OnButtonUp += BtnPlayAsPlayer;
		ControllerManager.UIHotKeyControls.BtnPlayAsGM.OnButtonUp -= BtnPlayAsGM;
		ControllerManager.UIHotKeyControls.BtnPlayAsGM.OnButtonUp += BtnPlayAsGM;
	}
	
	private void OnDisable() {
		ControllerManager.UIHotKeyControls.BtnToggleFlashLight.OnButtonUp -= BtnToggleFlashLight;
		ControllerManager.UIHotKeyControls.BtnPlayAsPlayer.OnButtonUp -= BtnPlayAsPlayer;
		ControllerManager.UIHotKeyControls.BtnPlayAsGM.OnButtonUp -= BtnPlayAsGM;
	}

	void BtnPlayAsGM(InputAction.CallbackContext obj) {
		if(CampaignSessionManager.CanLocalPlayerGm()) {
			SetLocalClientMode(ClientMode.GameMaster);
		}
	}

	void BtnPlayAsPlayer(InputAction.CallbackContext obj) {
		SetLocalClientMode(ClientMode.Player);
	}

	void BtnToggleFlashLight(InputAction.CallbackContext obj) {
		if(CampaignSessionManager.CanLocalPlayerGm() == false)
			return;
		if(MouseManager.IsInputFieldActive())
			return;
		ToggleFlashLight();
	}

	public static void SetLocalClientMode(ClientMode mode) {
		// Returns early only when the session already records this mode for this client; with no
		// record the mode is always pushed.
		if(BoardSessionManager.ClientsModes.TryGetValue(Id, out var existingMode) && mode == existingMode) {
			return;
		}

		BoardSessionManager.PushLocalClientMode(mode);

		if(mode == ClientMode.Player) {
			BoardBuilder.State.Msg<BoardBuilder.Mode.Disable>();
			if(GmOverlayManager.HasInstance)
				GmOverlayManager.Instance.ToggleClose();
			

			var currentSelectedCreature = SelectedCreatureId;
			// Searches from the selected creature's position, or from the camera when its data is
			// missing. The camera only turns to the nearest owned creature if it is within 10
			// units, and with no owned creature found the selection is cleared.
			if(currentSelectedCreature != default && HasControlOfCreature(SelectedCreatureId) == false) {
				float3 currentPosition = CreatureManager.TryGetCreatureData(SelectedCreatureId, out var creatureData) ? creatureData.Position : CameraController.ControllerPosition;
				if(CreatureManager.TryGetPlayerOwnedCreatureIds(LocalPlayer.Id, out var creatures)
					&& CreatureManager.FindClosestCreatureToPos(creatures, currentPosition, out var closeCreature, out var distance)) {
					SelectedCreatureId = closeCreature;
					if(distance <= 10) {
						CameraController.LookAtCreature(closeCreature);
					}
				} else {
					SelectedCreatureId = default;
				}
			}
		}
	}

	/// <summary>
	/// Only acts on a board: the first press spawns the light over the network at the origin, and
	/// the next destroys it and forgets the reference.
	/// </summary>
	private static void ToggleFlashLight() {

		if(BoardSessionManager.InBoard) {
			if(_flashLight == null) {
				var light = PhotonNetwork.Instantiate("_FlashLight", new Vector3(0, 0, 0), Quaternion.identity, 0);
				_flashLight = light.GetComponent<FlashLight>();
			} else {
				Destroy(_flashLight.gameObject);
				_flashLight = null;
			}
		}
	}

	/// <summary>
	/// GM mode grants control of any creature, whatever the ownership.
	/// </summary>
	public static bool CanControlCreature(CreatureGuid creatureGuid) {
		return IsInGmMode || HasControlOfCreature(creatureGuid);
	}

	public static bool HasControlOfCreature(CreatureGuid creatureGuid) {
		return CreatureManager.ClientHasControlOfCreature(Id, creatureGuid);
	}
}

/*
 * Tracks networked dice rolls by roll id, from registration through gathering and throwing to a
 * result that every client receives. A local roll is created with a descriptor of groups and dice,
 * and dice join rolls through RegisterDie. FixedUpdate polls each roll until its dice stop or a
 * timeout passes. The local roll then matches its dice to the descriptor, reads each die's face
 * value, serializes the result and broadcasts it over Photon, and each receiving client shows it
 * unless it is hidden GM-only. The master client also destroys, every few seconds, dice that have
 * no active owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Photon;
using Unity.Collections;
using UnityEngine;

[SingletonResource("DiceManager/_DiceManager")]
public class DiceManager : PhotonSimpleSingletonBehaviour<DiceManager>
{
	public enum DiceOperator : byte
	{
		Add,
		Subtract
	}

	[Serializable]
	public class DiceResultData
	{
		public readonly string Resource;

		public readonly short[] Results;
		public readonly DiceOperator DiceOperator;

		public readonly short Modifier;

		public DiceResultData(string resource, DiceOperator diceOperator, short[] results, short modifier)
		{
			Resource = resource;
			Results = results;
			DiceOperator = diceOperator;
			Modifier = modifier;
		}

		public Texture2D GetIcon()
		{
			Die die = Resources.Load<Die>(Resource);

			if (die != null)
			{
				return die.DiceIcon;
			}

			return null;
		}

		public string GetDiceType()
		{
			Die die = Resources.Load<Die>(Resource);

			if (die != null)
			{
				return die.DieName;
			}

			return "D?";
		}
	}

	[Serializable]
	public class DiceGroupResultData
	{
		public readonly string Name;
		public readonly DiceResultData[] Dice;

		public DiceGroupResultData(string name, DiceResultData[] dice)
		{
			Name = name;
			Dice = dice;
		}
	}

	[Serializable]
	public class DiceRollResultData
	{
		public readonly int RollId;
		public readonly DiceGroupResultData[] GroupResults;

		public DiceRollResultData(int rollId, DiceGroupResultData[] groupResults)
		{
			RollId = rollId;
			GroupResults = groupResults;
		}
	}

	/// <summary>
	/// Seconds after a throw, summed from Time.deltaTime in FixedRollUpdate, after which the result
	/// is sent even if some dice still report rolling.
	/// </summary>
	private const float DICE_TIMEOUT = 5;

	public const int MAX_NUMBER_OF_DICE = 40;

	[SerializeField]
	private AudioEvent _diceStopped;

	private GameObject diceRoot;

	public readonly struct DiePhysicsLayers
	{
		public readonly BouncePhysicsLayer PickupPhysicsLayer;
		public readonly BouncePhysicsLayer ThrowPhysicsLayer;

		public DiePhysicsLayers(BouncePhysicsLayer pickupPhysicsLayer, BouncePhysicsLayer throwPhysicsLayer)
		{
			PickupPhysicsLayer = pickupPhysicsLayer;
			ThrowPhysicsLayer = throwPhysicsLayer;
		}

		public void Deconstruct(out BouncePhysicsLayer pickupPhysicsLayer, out BouncePhysicsLayer throwPhysicsLayer)
		{
			pickupPhysicsLayer = PickupPhysicsLayer;
			throwPhysicsLayer = ThrowPhysicsLayer;
		}
	}

	/// <summary>
	/// Set from the two serialized layer fields in OnSetupInternals; it holds the struct default
	/// until the singleton has been set up.
	/// </summary>
	public static DiePhysicsLayers DicePhysicsLayers { get; private set; }

	private class DiceRoll
	{
		private readonly int _diceRollId;

		private bool _gmOnly;

		/// <summary>
		/// The setter pushes the flag to every die already in the roll, and AddDie copies it onto
		/// dice that join later, so all dice of a roll share one value.
		/// </summary>
		public bool GmOnly
		{
			get => _gmOnly;
			private set
			{
				_gmOnly = value;

				for (int i = 0; i < _dice.Count; i++)
				{
					_dice[i].GmOnly = value;
				}
			}
		}

		private readonly List<Die> _dice = new List<Die>();


		private bool _throwingDice;
		private float _diceTimer;
		private Vector3[] _offsets;
		private readonly bool _isLocalRoll;
		private readonly DiceRollDescriptor _rollDescriptor;

		/// <summary>
		/// Local rolls must carry a created descriptor and remote rolls must not, since only local
		/// rolls build and send results. GmOnly is set while _dice is still empty, so its loop
		/// touches no die here.
		/// </summary>
		public DiceRoll(bool isLocalRoll, int diceRollId, bool gmOnly, DiceRollDescriptor rollDescriptor)
		{
			Bounce.BDebug.AssertHard(isLocalRoll == rollDescriptor.IsCreated, "roll descriptor must be populated for local rolls. isLocalRoll={0} descriptor={1}", isLocalRoll, rollDescriptor);
			_isLocalRoll = isLocalRoll;
			_diceRollId = diceRollId;
			GmOnly = gmOnly;
			_rollDescriptor = rollDescriptor;
		}

		/// <summary>
		/// A die already in the roll is ignored, so registering it twice neither duplicates it nor
		/// counts it twice when grouping.
		/// </summary>
		public void AddDie(Die die)
		{
			if (!_dice.Contains(die))
			{
				_dice.Add(die);
				die.GmOnly = GmOnly;
			}
		}

		public void RemoveDie(Die die)
		{
			_dice.Remove(die);
		}

		/// <summary>
		/// Ignored while a throw is in progress. Each call refreshes the offsets and steps each die
		/// toward its own point around the target position.
		/// </summary>
		public void GatherDice(Vector3 position)
		{
			if (_throwingDice) { return; }
			MakeRoomPickupPoints();

			for (var i = 0; i < _dice.Count; i++)
			{
				_dice[i].MoveTowards(position + _offsets[i]);
			}
		}

		public void ClearAllDice(bool suppressDeregister = false)
		{
			for (int i = _dice.Count, index = 0; index < i; index++)
			{
				_dice[index].Destroy(suppressDeregister);
			}

			_dice.Clear();
		}

		/// <summary>
		/// Emptying _offsets makes the next MakeRoomPickupPoints call find fewer offsets than dice
		/// and generate a fresh random set.
		/// </summary>
		public void ThrowDice()
		{
			if (_throwingDice) { return; }

			_throwingDice = true;
			_diceTimer = 0;

			for (var i = 0; i < _dice.Count; i++)
			{
				_dice[i].ThrowDie();
			}

			_offsets = new Vector3[0];
		}

		/// <summary>
		/// The timer is still zero on the first tick after a throw, so the settle check is skipped
		/// then and dice are only tested for rolling from the second tick onward.
		/// </summary>
		public void FixedRollUpdate()
		{
			if (!_throwingDice) { return; }

			if (_diceTimer != 0)
			{
				_throwingDice = false;

				for (var i = 0; i < _dice.Count; i++)
				{
					if (_dice[i].IsRolling)
					{
						_throwingDice = true;
						break;
					}
				}
			}

			_diceTimer += Time.deltaTime;

			// Once the timeout passes, _throwingDice goes false and the result is sent. Later
			// ticks return at the top, so the result goes out only once per throw.
			if (_diceTimer > DICE_TIMEOUT)
			{
				_throwingDice = false;

				GroupAndSendRollResult();
				return;
			}

			if (!_throwingDice)
			{
				GroupAndSendRollResult();
			}
		}

		/// <summary>
		/// Offsets start random within a 0.2-unit sphere and are rebuilt only when there are fewer
		/// than dice. For each pair closer than 0.33, only the earlier offset is pushed away from
		/// the later one by deltaTime units. With deltaTime 0.02, two offsets 0.1 apart move 0.02
		/// apart per call, so the spread builds over frames. Identical offsets give a zero
		/// direction and never separate.
		/// </summary>
		private void MakeRoomPickupPoints()
		{
			var diceCount = _dice.Count;

			if (_offsets == null || _offsets.Length < diceCount)
			{
				_offsets = new Vector3[diceCount];

				for (int i = 0; i < diceCount; i++)
				{
					_offsets[i] = UnityEngine.Random.insideUnitSphere * 0.2f;
				}
			}

			for (int i = 0; i < diceCount; i++)
			{
				for (int j = i + 1; j < diceCount; j++)
				{
					if (Vector3.Distance(_offsets[i], _offsets[j]) < 0.33f)
					{
						_offsets[i] += (_offsets[i] - _offsets[j]).normalized *
									   Time.deltaTime;
					}
				}
			}
		}

		/// <summary>
		/// Only local rolls report. Any mismatch between the dice and the descriptor logs an error
		/// and sends nothing.
		/// </summary>
		private void GroupAndSendRollResult()
		{
			if (!_isLocalRoll) { return; }

			if (_dice.Count == 0)
			{
				Debug.LogError("DiceRoll: Count=0");
				return;
			}

			if (!_rollDescriptor.IsCreated)
			{
				Debug.LogError("Dice descriptor not created");
				return;
			}

			int diceCount = _dice.Count;

			List<List<Die>> groupedDice = new List<List<Die>>(_dice.Count);

			for (int i = 0; i < diceCount; i++)
			{
				Die die = _dice[i];

				// Dice are bucketed by GroupId, padding with empty lists. For example, dice in
				// groups 0 and 2 give three lists, with list 1 empty, which must still match three
				// descriptor groups.
				while (groupedDice.Count < die.GroupId + 1)
				{
					groupedDice.Add(new List<Die>(2));
				}

				groupedDice[die.GroupId].Add(die);
			}

			DiceRollDescriptor descriptor = _rollDescriptor;
			int groupCount = descriptor.Groups.Length;

			if (groupCount != groupedDice.Count)
			{
				Debug.LogError($"descriptor and dice group len dont match {groupCount} -v- {groupedDice.Count}");
				return;
			}

			DiceGroupResultData[] groupData = new DiceGroupResultData[groupCount];

			for (int g = 0; g < groupCount; g++)
			{
				DiceGroupDescriptor groupDescriptor = descriptor.Groups[g];
				int diceLen = groupDescriptor.Dice.Length;
				List<Die> dice = groupedDice[g];
				DiceResultData[] result = new DiceResultData[diceLen];

				for (int d = 0; d < diceLen; d++)
				{
					DiceDescriptor dieDescriptor = groupDescriptor.Dice[d];
					short[] diceResult = new short[dieDescriptor.Count];

					// For each die the descriptor asks for, the first unused die of that resource
					// is taken and swap-removed from the bucket, so no die is read twice. One
					// missing die aborts the whole result, and dice beyond what the descriptor
					// names are ignored.
					for (int rd = 0; rd < dieDescriptor.Count; rd++)
					{
						int idx = dice.FindIndex((x) => x.Resource == dieDescriptor.Resource);

						if (idx == -1)
						{
							Debug.LogError("couldn't find requisite die of kind " + dieDescriptor.Resource);
							return;
						}

						Die rdie = dice[idx];
						dice.RemoveAtSwapBack(idx);
						// A die with no highlit icon contributes 0.
						diceResult[rd] = Convert.ToInt16(rdie.HighlitIcon?._value ?? 0);
					}

					result[d] = new DiceResultData(dieDescriptor.Resource, dieDescriptor.DiceOperator, diceResult, dieDescriptor.Modifier);
				}

				groupData[g] = new DiceGroupResultData(groupDescriptor.Name, result);
			}

			DiceRollResultData rollResultData = new DiceRollResultData(_diceRollId, groupData);
			SendDiceResult(GmOnly, rollResultData);
		}

		/// <summary>
		/// Because the method is generic, a struct visitor is passed by value without boxing. Each
		/// call receives its own copy, so state changed inside a struct visitor does not come back
		/// to the caller.
		/// </summary>
		public void VisitAllDice<T>(T visitor)
			where T : IDieVisitor
		{
			List<Die> dice = _dice;
			for (int i = dice.Count, index = 0; index < i; index++)
			{
				visitor.Visit(dice[index]);
			}
		}
	}

	/// <summary>
	/// Keyed by roll id. Its List is what FixedUpdate and the static VisitAllDice iterate.
	/// </summary>
	private readonly DictionaryList<int, DiceRoll> diceRollDictionary = new DictionaryList<int, DiceRoll>();

	/// <summary>
	/// ParentDie puts dice under this root, and both FixedUpdate and RemoveAllDiceFromBoard find
	/// dice by walking its children.
	/// </summary>
	protected override void OnSetupInternals()
	{
		diceRoot = new GameObject("Dice");
		diceRoot.transform.SetParent(transform);
		diceRoot.transform.position = Vector3.zero;

		DicePhysicsLayers = new DiePhysicsLayers(_pickupPhysicsLayer, _throwPhysicsLayer);
	}

	private int _lastDiceRollId;
	private float _clearOwnerlessDice;
	private const float CLEAR_OWNERLESS_DICE_FREQ = 5f;
	[SerializeField] private BouncePhysicsLayer _pickupPhysicsLayer;
	[SerializeField] private BouncePhysicsLayer _throwPhysicsLayer;

	private void FixedUpdate()
	{
		for (int i = 0; i < diceRollDictionary.List.Count; i++)
		{
			diceRollDictionary.List[i].FixedRollUpdate();
		}

		// The countdown is only reset on the master client, so on other clients it stays negative
		// and the ownership check is reached every tick but skipped.
		_clearOwnerlessDice -= Time.deltaTime;

		if (_clearOwnerlessDice < 0)
		{
			PhotonPlayer player = PhotonNetwork.player;
			if (player != null && player.IsMasterClient)
			{
				_clearOwnerlessDice = CLEAR_OWNERLESS_DICE_FREQ;

				foreach (var die in diceRoot.transform.Children())
				{
					Die d = die.GetComponent<Die>();
					// A die whose owner is gone or inactive is taken over by the master and then
					// network-destroyed.
					if (d.photonView.owner == null || d.photonView.owner.IsInactive)
					{
						d.photonView.TransferOwnership(player);
						PhotonNetwork.Destroy(d.gameObject);
					}
				}
			}
		}
	}

	public static void ParentDie(Die die)
	{
		if (HasInstance)
		{
			die.transform.SetParent(Instance.diceRoot.transform);
		}
	}

	/// <summary>
	/// Takes ownership of every die under the root before destroying it over the network, then has
	/// every client drop all of its roll records.
	/// </summary>
	public void RemoveAllDiceFromBoard()
	{
		foreach (var die in diceRoot.transform.Children())
		{
			var d = die.GetComponent<Die>();
			d.photonView.TransferOwnership(LocalClient.PhotonPlayer);
			PhotonNetwork.Destroy(d.gameObject);
		}

		photonView.RPC("RPC_EnsureAllDiceRollsRemoved", PhotonTargets.All);
	}

	/// <summary>
	/// Does nothing for an unknown roll id. The RPC also reaches this client and removes the
	/// record. The dice are destroyed with deregistration suppressed.
	/// </summary>
	public void ClearAllDice(int rollId)
	{
		if (diceRollDictionary.TryGetValue(rollId, out DiceRoll diceRoll))
		{
			photonView.RPC("RPC_EnsureDiceRollRemoved", PhotonTargets.All, rollId);
			diceRoll.ClearAllDice(true);
		}
	}

	[PunRPC]
	private void RPC_EnsureDiceRollRemoved(int rollId)
	{
		diceRollDictionary.Remove(rollId);
	}
	
	[PunRPC]
	private void RPC_EnsureAllDiceRollsRemoved()
	{
		diceRollDictionary.Clear();
	}

	public event Action OnClearDiceButtons;

	/// <summary>
	/// Does nothing when there is no instance or no subscriber.
	/// </summary>
	public static void ClearDiceButtons()
	{
		if (HasInstance && Instance.OnClearDiceButtons != null)
		{
			Instance.OnClearDiceButtons.Invoke();
		}
	}

	/// <summary>
	/// Combines a per-client counter with the Photon player ID times 100000, so ids from different
	/// players stay apart while the counter is below 100000. For example, player 3's fifth roll
	/// gets 300005. Returns -1 without an instance.
	/// </summary>
	private static int GetNewDiceRollId()
	{
		if (!HasInstance)
		{
			return -1;
		}

		Instance._lastDiceRollId++;

		return Instance._lastDiceRollId + PhotonNetwork.player.ID * 100000;
	}

	public static void RegisterDie(Die die, int rollId, bool gmOnly)
	{
		if (HasInstance)
		{
			if (!Instance.diceRollDictionary.TryGetValue(rollId, out DiceRoll diceRoll))
			{
				// A die arriving before its roll is known creates a remote-style roll with no
				// descriptor, so it only tracks dice and never sends results.
				diceRoll = new DiceRoll(false, rollId, gmOnly, default);
				Instance.diceRollDictionary.Add(rollId, diceRoll);
			}

			diceRoll.AddDie(die);
		}
	}

	/// <summary>
	/// The returned id is the key that GatherDice, ThrowDice and ClearAllDice expect. Dice
	/// registered under it join this roll.
	/// </summary>
	public static int CreateLocalRoll(DiceRollDescriptor rollDescriptor, bool isGmRoll)
	{
		int rollId = GetNewDiceRollId();
		DiceRoll diceRoll = new DiceRoll(true, rollId, isGmRoll, rollDescriptor);
		Instance.diceRollDictionary.Add(rollId, diceRoll);
		return rollId;
	}

	/// <summary>
	/// Unknown roll ids are ignored.
	/// </summary>
	public static void DeRegisterDie(Die die, int rollId)
	{
		if (HasInstance && Instance.diceRollDictionary.TryGetValue(rollId, out DiceRoll diceRoll))
		{
			diceRoll.RemoveDie(die);
		}
	}

	public void GatherDice(Vector3 position, int rollId)
	{
		if (diceRollDictionary.ContainsKey(rollId))
		{
			diceRollDictionary[rollId].GatherDice(position);
		}
	}

	public void ThrowDice(int rollId)
	{
		if (diceRollDictionary.ContainsKey(rollId))
		{
			diceRollDictionary[rollId].ThrowDice();
		}
	}

	/// <summary>
	/// AllViaServer routes the result through the server to every client, so the sender receives
	/// and displays it through RPC_DiceResult like everyone else.
	/// </summary>
	private static void SendDiceResult(bool isGmOnly, DiceRollResultData rollResultData)
	{
		var data = BinaryIO.ToByteArray(rollResultData, static (bw, val) => bw.Write(val));
		Instance.photonView.RPC("RPC_DiceResult", PhotonTargets.AllViaServer, isGmOnly, data);
	}

	public static void VisitAllDice<T>(T visitor) where T : IDieVisitor
	{
		if (!HasInstance) return;
		IReadOnlyList<DiceRoll> rolls = Instance.diceRollDictionary.List;
		for (int i = rolls.Count, index = 0; index < i; index++)
		{
			rolls[index].VisitAllDice(visitor);
		}
	}

	/// <summary>
	/// Ignored outside a board. The sender's client guid is taken from its Photon user id. If this
	/// client knows the roll, its own GmOnly flag overrides the flag in the message. Hidden GM-only
	/// rolls are shown only to clients in GM mode.
	/// </summary>
	[PunRPC]
	public void RPC_DiceResult(bool isGmOnly, byte[] diceListData, PhotonMessageInfo msgInfo)
	{
		if (!BoardSessionManager.InBoard)
		{
			return;
		}

		DiceRollResultData rolls = BinaryIO.FromByteArray(diceListData, static (br) => br.ReadDiceRollResultData());
		(ClientGuid clientGuid, PlayerGuid _) = PhotonConnectionManager.PhotonUserIdStringToIds(msgInfo.sender.UserId);
		ClientGuid fromClientGuid = clientGuid;

		if (diceRollDictionary.TryGetValue(rolls.RollId, out var localRoll))
		{
			isGmOnly = localRoll.GmOnly;
		}

		if (!isGmOnly || LocalClient.IsInGmMode)
		{
			GUIManager.DiceRollResult.DisplayResult(rolls, fromClientGuid);

			// send copy to chat screen
			GUIManager.Instance.Chat.AddDiceResultMessage(rolls, fromClientGuid);
		}
	}
}

public static partial class TSDiceSerializerExtensions
{
	/// <summary>
	/// A null group name is written as an empty string, so it arrives as "" rather than null.
	/// </summary>
	private static void Write(this System.IO.BinaryWriter writer, DiceManager.DiceGroupResultData groupResultData)
	{
		writer.Write(groupResultData.Name ?? "");
		writer.Write(groupResultData.Dice, (bw, val) => bw.Write(val));
	}

	/// <summary>
	/// Written as the roll id followed by the group array, the same order ReadDiceRollResultData
	/// reads.
	/// </summary>
	public static void Write(this System.IO.BinaryWriter writer, DiceManager.DiceRollResultData rollResultData)
	{
		writer.Write(rollResultData.RollId);
		writer.Write(rollResultData.GroupResults, (bw, val) => bw.Write(val));
	}

	private static DiceManager.DiceResultData ReadDiceResultData(this System.IO.BinaryReader reader)
	{
		// C# evaluates arguments in the order they are written, even when they are named, so this
		// line fixes the wire order: resource string, operator byte, short array, then a short
		// modifier.
		DiceManager.DiceResultData result = new DiceManager.DiceResultData(resource: reader.ReadString(),
			diceOperator: (DiceManager.DiceOperator)reader.ReadByte(),
			results: reader.ReadArray(reader.ReadInt16),
			modifier: reader.ReadInt16());

		return result;
	}

	private static DiceManager.DiceGroupResultData ReadDiceGroupResultData(this System.IO.BinaryReader reader)
	{
		DiceManager.DiceGroupResultData result = new DiceManager.DiceGroupResultData(
			name: reader.ReadString(),
			dice: reader.ReadArray(ReadDiceResultData));

		return result;
	}

	public static DiceManager.DiceRollResultData ReadDiceRollResultData(this System.IO.BinaryReader reader)
	{
		DiceManager.DiceRollResultData result = new DiceManager.DiceRollResultData(
			rollId: reader.ReadInt32(),
			groupResults: reader.ReadArray(ReadDiceGroupResultData));

		return result;
	}
}

/// <summary>
/// Asks for Count dice of one resource. Modifier and DiceOperator are copied into the
/// DiceResultData built for these dice.
/// </summary>
public readonly struct DiceDescriptor
{
	public readonly string Resource;
	public readonly int Count;
	public readonly short Modifier;
	public readonly DiceManager.DiceOperator DiceOperator;

	public DiceDescriptor(string resource, int count, short modifier, DiceManager.DiceOperator diceOperator)
	{
		Resource = resource;
		Count = count;
		Modifier = modifier;
		DiceOperator = diceOperator;
	}
}

public readonly struct DiceGroupDescriptor
{
	public readonly string Name;
	public readonly DiceDescriptor[] Dice;

	public DiceGroupDescriptor(string name, DiceDescriptor[] dice)
	{
		Name = name;
		Dice = dice;
	}
}

/// <summary>
/// IsCreated is true only through this constructor. The default value has IsCreated false and
/// Groups null, which marks a roll as remote.
/// </summary>
public readonly struct DiceRollDescriptor
{
	public readonly DiceGroupDescriptor[] Groups;
	public readonly bool IsCreated;

	public DiceRollDescriptor(DiceGroupDescriptor[] groups)
	{
		Groups = groups;
		IsCreated = true;
	}
}

/*
 * Keeps a static, shared list of the boards this user has published, plus change notifications for
 * it. The list is replaced wholesale from the backend whenever the backend state changes, and
 * between refreshes it is patched by socket broadcasts for updated and deleted boards. Publish,
 * delete, enable and import requests go through Api3 and report failures as timed info text. Board
 * links take the form of the URI header, a Base64 UTF-8 name segment and a 32-digit hex id. ToUri
 * builds these links, and ImportBoard parses them back before adding the board to the current
 * campaign.
 */
using Bounce.ManagedCollections;
using GarteTro;
using Bounce.Singletons;
using Bounce.Unmanaged;
using System;
using UnityEngine;
using Color = UnityEngine.Color;
using System.Text;

public class PublishedBoardManager : SimpleSingletonBehaviour<PublishedBoardManager>,
	IBroadcastListener<Api3PublishedBoardUpdated>,
	IBroadcastListener<Api3PublishedBoardDeleted>
{
	/// <summary>
	/// Static, so it outlives the singleton instance; the initial capacity is 10 entries.
	/// </summary>
	public static readonly BList<Api3PublishedBoardSummary0> OurPublishedBoards = new BList<Api3PublishedBoardSummary0>(10);

	public static event Action OnPublishedBoardListChanged;

	/// <summary>
	/// Links without this exact prefix are rejected by ImportBoard.
	/// </summary>
	public const string URI_HEADER = "talespire://published-board/";

	protected override void OnInstanceSetup()
	{
		RegisterForBroadcast();
		BackendManager.OnStateChange += OnBackendStateChange;
	}

    private static void OnBackendStateChange(BackendManager.State newState)
    {
	    RefreshSharedBoardsList();
    }

    protected override void OnInstanceDestroy()
	{
		// Removes every subscriber to the static event, so listeners must subscribe again once a
		// new instance exists.
		OnPublishedBoardListChanged = null;
		UnregisterFromBroadcast();
	}

	public static void RefreshSharedBoardsList()
	{
		if (!BackendManager.HasConnectionToBackend)
		{
			return;
		}

		var retries = 3;
		// A response code of 0 replaces the whole list. Other codes and errors leave it unchanged.
		// The last callback returns true for its first three calls and false after that.
		Api3.ListOwnPublishedBoards((resp) =>
		{
			if (resp.ResCode == 0)
			{
				OurPublishedBoards.Clear();
				OurPublishedBoards.AddRange(resp.Published);
				OnPublishedBoardListChanged?.Invoke();
			}
		}, _ => { }, we => retries-- > 0);
	}

	public static void DeletePublishedBoard(NGuid boardId)
	{
		if (!BackendManager.HasConnectionToBackend)
		{
			// Listeners are notified even though nothing was sent, and the list is unchanged.
			OnPublishedBoardListChanged?.Invoke();
			return;
		}

		var retries = 3;
		Api3.DeletePublishedBoard(boardId, (resp) =>
		{
			if (resp.ResCode != 0)
			{
				SystemMessage.DisplayInfoText("Was unable to delete the published board", 2.5f);
			}
		}, e =>
		{
			SystemMessage.DisplayInfoText("Was unable to delete the published board", 2.5f);
			OnPublishedBoardListChanged?.Invoke();
		}, we => retries-- > 0);
	}

	public static void SetPublishedState(NGuid boardId, bool enabled) 
	{
		if (!BackendManager.HasConnectionToBackend)
		{
			OnPublishedBoardListChanged?.Invoke();
			return;
		}

		var retries = 3;
		Api3.SetPublishedBoardState(enabled, boardId, (resp) =>
		{
			if (resp.ResCode != 0)
			{
				SystemMessage.DisplayInfoText("Was unable to update the publish state", 2.5f);
			}
		}, e =>
		{
			SystemMessage.DisplayInfoText("Was unable to update the publish state", 2.5f);
			OnPublishedBoardListChanged?.Invoke();
		},we => retries-- > 0);
    }

	public static void PublishCurrentBoard(string name, string description) 
	{
		var boardInfo = BoardSessionManager.CurrentBoardInfo;
		// Needs a valid current board, owner rights and a backend connection; otherwise the call
		// silently does nothing.
		if (!boardInfo.IsValid || !LocalPlayer.Rights.IsOwner || !BackendManager.HasConnectionToBackend)
		{
			return;
		}

		var retries = 3;
		Api3.PublishBoard(boardInfo.Id.Value, description, name, resp =>
		{
			if (resp.ResCode != 0)
			{
				SystemMessage.DisplayInfoText("Was unable to publish board", 2.5f);
			}
		}, e => { }, we => retries-- > 0);
    }

	public static void AskToAddPublishedBoardToCurrentCampaign(NGuid boardId, string name)
	{
		SystemMessage.SendSystemMessage("Import published board", $"Would you like to import the board '{name}' into your campaign?", "OK", 
			() => AddPublishedBoardToCurrentCampaign(boardId, name), "Nope", null);
	}

	public static void AddPublishedBoardToCurrentCampaign(NGuid boardId, string name)
	{
		if (!HasInstance || !CampaignSessionManager.InCampaign || !BackendManager.HasConnectionToBackend)
		{
			return;
		}

		var retries = 3;
		Api3.AddPublishedBoardToCampaign(name, boardId, resp =>
		{
			switch (resp.ResCode)
			{
				case 0:
					SystemMessage.DisplayInfoText("Board import successful!", 2.5f);
					break;
				// Code 4 gets its own message; any other nonzero code falls back to the generic
				// failure text.
				case 4:
					SystemMessage.DisplayInfoText("This campaign cannot contain any more boards", 2.5f);
					break;
				default:
					SystemMessage.DisplayInfoText("Board import failed :(", 2.5f);
					break;
			}

		}, e => {}, WE => retries-- > 0);
	}

	private void RegisterForBroadcast()
	{
		BackendSocketClient.RegisterForBroadcast<Api3PublishedBoardUpdated>(this);
		BackendSocketClient.RegisterForBroadcast<Api3PublishedBoardDeleted>(this);
	}

	private void UnregisterFromBroadcast()
	{
		BackendSocketClient.UnregisterFromBroadcast<Api3PublishedBoardUpdated>(this);
		BackendSocketClient.UnregisterFromBroadcast<Api3PublishedBoardDeleted>(this);
	}

	public void OnBroadcastMessage(Api3PublishedBoardUpdated msg)
    {
		var summary = new Api3PublishedBoardSummary0
		{
			Id = msg.PublishedBoardId,
			GroupId = msg.GroupId,
			Name = msg.Name,
			Description = msg.Description,
			Enabled = msg.Enabled,
		};

		// Acts as an upsert keyed by published board id: unknown ids are appended and known ones
		// overwritten.
		int index = OurPublishedBoards.FindIndex(x => x.Id == msg.PublishedBoardId);
		if (index == -1)
		{
			OurPublishedBoards.Add(summary);
		}
		else
		{
			OurPublishedBoards[index] = summary;
		}
		OnPublishedBoardListChanged?.Invoke();
	}

    public void OnBroadcastMessage(Api3PublishedBoardDeleted msg)
    {
		var index = OurPublishedBoards.FindIndex(x => x.Id == msg.PublishedBoardId);
		if (index != -1)
		{
			// Swap-back removal moves the last entry into the gap, so list order is not kept.
			// Listeners are notified even if the id was absent.
			OurPublishedBoards.RemoveAtSwapBack(index);
		}
		OnPublishedBoardListChanged?.Invoke();
	}

    public static string EncodeName(string name)
    {
	    // Example: "Cave" becomes "Q2F2ZQ==".
	    return Convert.ToBase64String(Encoding.UTF8.GetBytes(name));
    }

    /// <summary>
    /// Any failure, including a null input or invalid Base64, yields false with a null name instead
    /// of throwing.
    /// </summary>
    public static bool TryDecodeName(string base64EncodedData, out string name)
    {
	    try
	    {
		    var bytes = Convert.FromBase64String(base64EncodedData);
		    name = System.Text.Encoding.UTF8.GetString(bytes);
		    return true;
	    }
	    catch
	    {
		    name = null;
		    return false;
	    }
    }

    public static void ImportBoard(string url)
    {
	    try
	    {
		    if (string.IsNullOrWhiteSpace(url))
		    {
			    return;
		    }

		    // The prefix match is case-sensitive and ordinal-free, using StartsWith with the
		    // current culture.
		    if (!url.StartsWith(URI_HEADER))
		    {
			    SystemMessage.DisplayInfoText("That doesn't seem to be a valid board uri", 4);
			    return;
		    }
		    // Segment 1 is read as the Base64 name and segment 2 as the hex board id, matching the
		    // layout ToUri writes.
		    var parts = LocalConnectionManager.GetTaleSpireUrlParts(url);
		    if (!NGuid.TryParseHexString(parts[2], out var board))
		    {
			    SystemMessage.DisplayInfoText("That does not seem to be a valid board uri", 4);
				return;
		    }

		    if (!TryDecodeName(parts[1], out var name))
		    {
			    SystemMessage.DisplayInfoText("That does not seem to be a valid board uri name segment", 4);
			    return;
		    }

		    AddPublishedBoardToCurrentCampaign(board, name);
	    }
	    catch
	    {
			SystemMessage.DisplayInfoText("Encountered an error processing the board uri", 4);
		}
    }
}

static class Api3PublishedBoardSummaryExtensions
{
	public static string ToUri(this Api3PublishedBoardSummary0 summary)
	{
		var nameBase64Encoded = PublishedBoardManager.EncodeName(summary.Name);
		NGuid BoardId = summary.Id;
		// Each of the four components is formatted as eight lowercase hex digits, giving 32
		// characters; a component of 1 becomes "00000001".
		var idString = $"{BoardId.Data.x:x8}{BoardId.Data.y:x8}{BoardId.Data.z:x8}{BoardId.Data.w:x8}";
		return $"{PublishedBoardManager.URI_HEADER}{nameBase64Encoded}/{idString}";
	}
}

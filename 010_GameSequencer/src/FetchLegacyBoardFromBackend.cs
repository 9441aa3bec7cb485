/*
 * Downloads a legacy board file from the backend to a given path, as a state machine that starts
 * itself on construction. FetchingInfo asks the backend for the board's URL, and DownloadingBoard
 * saves it to the destination and polls until it finishes. Callers read HasCompleted and
 * HasSucceeded, and FinalBoardPath only after success.
 */
using Bounce.Unmanaged;
using UnityEngine;

public class FetchLegacyBoardFromBackend : StateM<FetchLegacyBoardFromBackend>
{
	public BoardInfo BoardInfo;
	
	private readonly string _filePath;
	private string          _boardUrl;
	
	public string FinalBoardPath;
	
	public bool HasCompleted => CurrentStateIs<Succeeded>() || CurrentStateIs<Failed>();
	public bool HasSucceeded => CurrentStateIs<Succeeded>();
	
	
	public FetchLegacyBoardFromBackend( string destinationPath, BoardInfo boardInfo, bool noisy = false ) : base( noisy )
	{
		if (destinationPath == null)
		{
			throw new System.Exception( "FetchBoardFromBackend: destinationPath may not be null" );
		}

		AddState<FetchingInfo   >( defaultState: true );
		AddState<DownloadingBoard>();
		AddState<Succeeded>();
		AddState<Failed   >();

		BoardInfo  = boardInfo;
		_filePath = destinationPath;
		
		// Begin is called here, so the info request goes out as soon as the object exists and no
		// separate start call is needed.
		CurrentState.Begin();
	}

	
	private class FetchingInfo : State
	{
		public override void Begin()
		{
			var boardInfo = Parent.BoardInfo;

			int retries = 3;
			
			GarteTro.Api3.BoardGetInfo( boardInfo.Id.Value, boardInfo.CampaignId.Value, BackendManager.SessionId, resp =>
			{
				if ( resp.ResCode == GarteTro.ResCode.Ok )
				{
					Parent._boardUrl = resp.BoardUrl;
					SwitchState<DownloadingBoard>();
				}
				else
				{
					SwitchState<Failed>();
				}
			}, e =>
			{
				SwitchState<Failed>();
			}, we =>
			{
				// With retries starting at 3, this returns true on the first three calls and false
				// on the fourth.
				--retries;
				return retries >= 0;
			}, 15.0f );

		}
	}

	
	private class DownloadingBoard : State
	{
		private DumberDownloader.Request _downloadRequest;


		public override void Begin()
		{
			_downloadRequest = DumberDownloader.S3( Parent._boardUrl, Parent._filePath, default );
		}


		public override void Update()
		{
			if ( _downloadRequest.HasCompleted )
			{
				if ( _downloadRequest.CompletedSuccessfully )
				{
					// Set only on success, so it stays unset after a failed download.
					Parent.FinalBoardPath = Parent._filePath;
					SwitchState<Succeeded>();
				}
				else
				{
					Debug.LogError( $"Board download failed ({Parent._boardUrl}):\n{_downloadRequest.ErrorMessage}" );
					SwitchState<Failed>();
				}
			}
		}
	}
	
	
	private class Succeeded : State
	{
	}

	
	private class Failed : State
	{
	}
}

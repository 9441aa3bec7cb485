using System;
using Steamworks;
using System.Text;
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
	/// <summary>
	/// An id of 0 is passed to RestartAppIfNecessary as it stands.
	/// </summary>
	private static AppId_t OUR_APP_ID = ( AppId_t )0u;
	public bool Enabled = true;

	private static SteamManager Instance
	{
		get
		{
			// The object made here registers itself as _instance in its own Awake.
			if( _instance == null )
			{
				return new GameObject( nameof( SteamManager ) )
				   .AddComponent<SteamManager>( );
			}

			return _instance;
		}
	}

	private static bool _everInialized;

	private static SteamManager _instance;
	private SteamAPIWarningMessageHook_t _steamAPIWarningMessageHook;

	public static int CachedBuildID { get; private set; } = 0;

	/// <summary>
	/// Every read asks Steam again and fires OnBuildIDChanged, even when the value is unchanged.
	/// </summary>
	private static int BuildId
	{
		get
		{
			CachedBuildID = SteamApps.GetAppBuildId( );
			OnBuildIDChanged?.Invoke( CachedBuildID );
			return CachedBuildID;
		}
	}

	public static event Action<int> OnBuildIDChanged;

	public static bool Initialized { get; private set; }

	/// <summary>
	/// Any non-null reason counts as failure, including the one set by a second initialisation
	/// attempt.
	/// </summary>
	public static bool InitFailed => FailedReason != null;

	public static string FailedReason { get; private set; }

	private static void SteamAPIDebugTextHook( int nSeverity, StringBuilder pchDebugText )
	{
		Debug.LogWarning( pchDebugText );
	}

	private void Awake( )
	{
		// Only one instance of SteamManager at a time!
		if( _instance != null )
		{
			Destroy( gameObject );
			return;
		}

		_instance = this;

		// A disabled manager still claims the singleton slot, but it never initialises Steam.
		if( !Enabled )
			return;

		// _everInialized is static, so it lasts across instances; a second manager in the same run
		// records a failure instead of calling Init again.
		if( _everInialized )
		{
			FailedReason = "Tried to Initialize the SteamAPI twice in one session!";
			return;
		}

		// These checks only log; startup carries on even when they fail.
		if( !Packsize.Test( ) )
		{
			Debug.LogError( "[Steamworks.NET] Packsize Test returned false, the wrong version of Steamworks.NET is being run in this platform.", this );
		}

		if( !DllCheck.Test( ) )
		{
			Debug.LogError( "[Steamworks.NET] DllCheck Test returned false, One or more of the Steamworks binaries seems to be the wrong version.", this );
		}

		try
		{
			// If Steam is not running or the game wasn't started through Steam, SteamAPI_RestartAppIfNecessary starts the
			// Steam client and also launches this game again if the User owns it. This can act as a rudimentary form of DRM.
			if( SteamAPI.RestartAppIfNecessary( OUR_APP_ID ) )
			{
				Application.Quit( );
				return;
			}
		}
		catch( System.DllNotFoundException e ) // We catch this exception here, as it will be the first occurrence of it.
		{
			Debug.LogError( "[Steamworks.NET] Could not load [lib]steam_api.dll/so/dylib. It's likely not in the correct location. Refer to the README for more details.\n" + e, this );

			Application.Quit( );
			return;
		}

		// Initializes the Steamworks API.
		// If this returns false then this indicates one of the following conditions:
		// [*] The Steam client isn't running. A running Steam client is required to provide implementations of the various Steamworks interfaces.
		// [*] The Steam client couldn't determine the App ID of game. If you're running your application from the executable or debugger directly then you must have a [code-inline]steam_appid.txt[/code-inline] in your game directory next to the executable, with your app ID in it and nothing else. Steam will look for this file in the current working directory. If you are running your executable from a different directory you may need to relocate the [code-inline]steam_appid.txt[/code-inline] file.
		// [*] Your application is not running under the same OS user context as the Steam client, such as a different user or administration access level.
		// [*] Ensure that you own a license for the App ID on the current Steam account. Your game must show up in your Steam library.
		// [*] Your App ID is not completely set up, i.e. in Release State: Unavailable, or it's missing default packages.
		// Valve's documentation for this is located here:
		// https://partner.steamgames.com/doc/sdk/api#initialization_and_shutdown
		Initialized = SteamAPI.Init( );
		if( !Initialized )
		{
			Debug.LogError(
				"[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.",
				this );

			FailedReason = "[Steamworks.NET] SteamAPI_Init() failed. Refer to Valve's documentation or the comment above this line for more information.";

			return;
		}

		var userId = SteamUser.GetSteamID( );
		Debug.Log( "-- Noice. Steamworks started fine. SteamID=" + userId + " PersonalName=" + SteamFriends.GetPersonaName( ) + " BuildId=" + BuildId );

		// Set only after Init succeeds, so a failed attempt doesn't stop later tries in Awake.
		_everInialized = true;
	}

	// This should only ever actually be called once per run, unless the SteamAPI is not initialized in which case it will be
	// called on every OnEnable() call.
	private void OnEnable( )
	{
		if( _instance == null )
		{
			_instance = this;
		}

		if( !Initialized )
		{
			return;
		}

		// The hook is kept in a field so the delegate handed to native code stays referenced.
		if( _steamAPIWarningMessageHook == null )
		{
			_steamAPIWarningMessageHook = SteamAPIDebugTextHook;
			SteamClient.SetWarningMessageHook( _steamAPIWarningMessageHook );
		}
	}

	// OnApplicationQuit gets called too early to shutdown the SteamAPI.
	// Because the SteamManager should be persistent and never disabled or destroyed we can shutdown the SteamAPI here.
	// Thus it is not recommended to perform any Steamworks work in other OnDestroy functions as the order of execution can not be garenteed upon Shutdown. Prefer OnDisable().
	private void OnDestroy( )
	{
		// Only the registered instance shuts Steam down, so destroying a duplicate leaves the API
		// running.
		if( _instance != this )
		{
			return;
		}

		_instance = null;

		if( !Initialized )
		{
			return;
		}

		SteamAPI.Shutdown( );
	}

	private void Update( )
	{
		if( !Initialized )
		{
			return;
		}

		// Run Steam client callbacks
		SteamAPI.RunCallbacks( );
	}
}

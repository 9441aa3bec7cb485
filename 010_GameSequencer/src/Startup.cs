/*
 * Opens a 640×480 window and loads the Systems scene and then the Login scene additively, waiting
 * for each. It then makes Login the active scene, sets up the resolution watch and, two frames
 * later, applies saved settings before unloading its own scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Startup : MonoBehaviour
{
	private void Awake( )
	{
		Screen.SetResolution( 640, 480, false );

		// Store current scene reference for the StartupScene.
		var originalScene = SceneManager.GetActiveScene( );

		SceneManager.LoadScene( "Systems", LoadSceneMode.Additive );

		StartCoroutine( WhenLoaded( originalScene ) );
	}

	private IEnumerator WhenLoaded( Scene startupScene )
	{
		var systems = SceneManager.GetSceneByName( "Systems" );
		yield return new WaitUntil( ( ) =>
										{
											return systems.isLoaded;
										} );

		var login = SceneManager.GetSceneByName( "Login" );
		if( !login.IsValid( ) )
		{
			SceneManager.LoadScene( "Login", LoadSceneMode.Additive );
			login = SceneManager.GetSceneByName( "Login" );

			yield return new WaitUntil( ( ) =>
											{
												return login.isLoaded;
											} );
		}

		// Login becomes the active scene before this object's own scene is unloaded at the end,
		// which also ends this coroutine.
		SceneManager.SetActiveScene( login );
		GameSettings.SetupResolutionWatch( );
		yield return new WaitForEndOfFrame( );
		yield return new WaitForEndOfFrame( );
		GameSettings.ApplySettingsFromFile( );
		//Unload this Scene for memory purposes
		SceneManager.UnloadSceneAsync( gameObject.scene );
	}
}

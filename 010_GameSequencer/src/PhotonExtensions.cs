/*
 * Returns a player's ClientVersion property, or 12 when the player or the value is null.
 */
using UnityEngine;

public static class PhotonExtensions
{
	public static int GetTsClientVersion( this PhotonPlayer player )
	{
		return ( int )( player?.CustomProperties[ "ClientVersion" ] ?? 12 );
	}
}

/*
 * Keeps three volume levels, a time of day and a sun direction in step across a Photon room. A
 * client that calls a setter takes ownership of the view and then streams its values. The other
 * clients store what they receive as targets and ease toward them in Update. Time of day and sun
 * direction ease on every client through a wrap-aware lerp, so they travel the short way round
 * their cycle.
 */
using Bounce.Singletons;
using Photon;
using UnityEngine;

public class IngameRTSettingSyncer : PunBehaviour, IPunObservable
{
	private float _targetVolume = 0.1f;
	private float _volume = 0.1f;
	private float _targetAmbientVolume = 0.1f;
	private float _ambientVolume = 0.1f;
	private float _targetEffectVolume = 1f;
	private float _effectVolume = 1f;
	private float _targetTimeOfDay = 0.85f;
	private float _timeOfDay = 0.82f;
	private float _targetSunDir = 0.7f;
	private float _sunDir = 0.7f;
	
	public void TakeOwnership( )
	{
		if( photonView.isMine == false )
		{
			photonView.TransferOwnership( PhotonNetwork.player );
		}
	}

	public void OnPhotonSerializeView( PhotonStream stream, PhotonMessageInfo info )
	{
		// The owner sends its current volumes but its target time and sun values. Receivers read
		// the same five values in the same order, so both branches must change together.
		if( stream.isWriting )
		{
			stream.SendNext( _volume );
			stream.SendNext( _ambientVolume );
			stream.SendNext( _effectVolume );

			stream.SendNext( _targetTimeOfDay );
			stream.SendNext( _targetSunDir );
		}
		else
		{
			_targetVolume = ( float ) stream.ReceiveNext( );
			_targetAmbientVolume = ( float ) stream.ReceiveNext( );
			_targetEffectVolume = ( float ) stream.ReceiveNext( );

			_targetTimeOfDay = ( float ) stream.ReceiveNext( );
			_targetSunDir = ( float ) stream.ReceiveNext( );
		}
	}

	private void Update( )
	{
		if( !photonView.isMine )
		{
			_volume = Mathf.Lerp( _volume, _targetVolume, Time.deltaTime * 8 );
			_ambientVolume = Mathf.Lerp( _ambientVolume, _targetAmbientVolume, Time.deltaTime * 8 );
			_effectVolume = Mathf.Lerp( _effectVolume, _targetEffectVolume, Time.deltaTime * 8 );
			_effectVolume = Mathf.Lerp( _effectVolume, _targetEffectVolume, Time.deltaTime * 8 );
		}
		_timeOfDay = LerpWrap( _timeOfDay, _targetTimeOfDay, Time.deltaTime * 16 ,1);
		_sunDir = LerpWrap( _sunDir, _targetSunDir, Time.deltaTime * 16, 360);
	}
	
	/// <summary>
	/// For a 0–1 cycle the values are scaled to degrees so that LerpAngle takes the short way
	/// round. For example, 0.95 becomes 342° and 0.05 becomes 18°, and the lerp runs up through
	/// 360°; a result of 378° becomes 1.05, which % 1 turns into 0.05. Negative inputs are replaced
	/// by the wrap value first.
	/// </summary>
	private float LerpWrap( float min, float max, float time, float wrapValue )
	{
		if( wrapValue != 360)
		{
			min = min < 0 ? wrapValue : min;
			max = max < 0 ? wrapValue : max;
		
			min = min == 0 ? 0 : min / wrapValue;
			max = max == 0 ? 0 : max / wrapValue;
		
			min = min * 360;
			max = max * 360;
			
			var angle = Mathf.LerpAngle( min, max, time );
			angle = angle == 0 ? 0 : angle / 360;
			return angle % wrapValue;
		}
		else
		{
			return Mathf.LerpAngle( min, max, time );
		}
		
	}
	
	public void SetVolume( float volume )
	{
		TakeOwnership( );
		_volume = volume;
	}

	public void SetAmbientVolume( float volume )
	{
		TakeOwnership( );
		_ambientVolume = volume;
	}

	public void SetEffectVolume( float volume )
	{
		TakeOwnership( );
		_effectVolume = volume;
	}
	
	public void SetTimeOfDay( float value )
	{
		TakeOwnership( );
		_targetTimeOfDay = value;
	}
	
	public void SetSunDirection( float value )
	{
		TakeOwnership( );
		
		_targetSunDir = value;
	}

	public void SetDefaultAtmosphere( )
	{
		photonView.RPC( nameof( RPC_SetDefaultAtmosphere ), PhotonTargets.All );
	}

	[PunRPC]
	private void RPC_SetDefaultAtmosphere( )
	{
		AtmosphereManager.Instance.ApplyDefaultAtmosphere( );
	}
}

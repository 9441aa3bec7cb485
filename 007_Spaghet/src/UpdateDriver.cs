/*
 * Links one MonoBehaviour to ExternalUpdateManager. Registering hands this driver to the manager,
 * whose frame loop calls DoUpdate until it returns false, the object is destroyed, or
 * CancelUpdates clears it.
 */
using UnityEngine;

public class UpdateDriver<T> : ExternalUpdateManager.Driver
	where T : MonoBehaviour, IExternallyUpdated
{
	private ExternalUpdateManager _externalUpdateManager;
	private T _thing;

	public UpdateDriver(T thing)
	{
		_thing = thing;
	}

	internal override bool MaybeUpdate()
	{
		return _thing != null && _thing.DoUpdate();
	}

	public void RequestUpdates()
	{
		// Registers only while the target exists; the manager is looked up and cached in the
		// field.
		if (_thing != null && (_externalUpdateManager != null | ExternalUpdateManager.TryGetInstance(out _externalUpdateManager)))
		{
			_externalUpdateManager.RequestUpdates(this);
		}
	}

	public void CancelUpdates()
	{
		_thing = null;
	}
}

/*
 * Calls the registered drivers once per frame from a single behaviour and drops any driver that
 * returns false or throws; a hash set keeps each registration unique.
 */
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Singletons;

public class ExternalUpdateManager : SimpleSingletonBehaviour<ExternalUpdateManager>
{
	public abstract class Driver
	{
		internal abstract bool MaybeUpdate();
	}

	private void Update()
	{
		var driverArray = _updateDrivers.GetBufferUnsafe(out var length);
		// Iterates backwards so that swap-back removal moves an already-visited last driver into
		// the freed slot, and no driver is skipped.
		for (var driverIndex = length - 1; driverIndex >= 0; driverIndex--)
		{
			var driver = driverArray[driverIndex];
			try
			{
				if (!driver.MaybeUpdate())
				{
					_updateDriversLookup.Remove(driver);
					_updateDrivers.RemoveAtSwapBack(driverIndex);
				}
			}
			catch
			{
				_updateDriversLookup.Remove(driver);
				_updateDrivers.RemoveAtSwapBack(driverIndex);
				// Rethrowing ends this frame's pass, so the drivers at lower indices wait until
				// the next frame.
				throw;
			}
		}
	}

	public void RequestUpdates(Driver updateDriver)
	{
		if (_updateDriversLookup.Add(updateDriver))
		{
			_updateDrivers.Add(updateDriver);
		}
	}

	private readonly BList<Driver> _updateDrivers = new BList<Driver>(10);
	private readonly HashSet<Driver> _updateDriversLookup = new HashSet<Driver>();
}

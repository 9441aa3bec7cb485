/*
 * Singleton that exposes developer toggles read from a DevOptions asset and caps the number of
 * Unity job worker threads during setup.
 */
using Bounce.Singletons;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

public class DevSettings : SimpleSingletonBehaviour<DevSettings>
{
	public DevOptions EditorOptions;
	public DevOptions BuildOptions;

	/// <summary>
	/// Both static toggles read BuildOptions through Instance, so they need the singleton to exist.
	/// </summary>
	public static bool NoisyStateMachines => Instance.BuildOptions.NoisyStateMachines;
	public static bool DefaultBoardWorksInEditor => Instance.BuildOptions.DefaultBoardWorksInEditor;

	protected override void OnSetupInternals()
	{
		// Caps workers at eight: a maximum of 15 gives 8, a maximum of 4 stays 4.
		JobsUtility.JobWorkerCount = math.min(8, JobsUtility.JobWorkerMaximumCount);
	}
}

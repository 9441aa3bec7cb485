using Bounce.Singletons;
using Unity.Entities;
using UnityEngine;

/// <summary>
/// Many systems are already disabled, but some are not such as <see cref="UnityEngine.Physics"/> and default ECS <see cref="World"/>
/// </summary>
public class UnitySystemManager : SimpleSingletonBehaviour<UnitySystemManager>
{
    [SerializeField]
    private bool _disableUnityPhysicsAutoSimulationInStandalone;

    [SerializeField]
    private bool _disableUnityEcsSystemsInStandalone;

    protected override void OnSetupInternals()
    {
        // With autoSimulation off, physics only advances when Physics.Simulate is called
        // explicitly.
        UnityEngine.Physics.autoSimulation = !_disableUnityPhysicsAutoSimulationInStandalone;

        if(_disableUnityEcsSystemsInStandalone)
            World.DefaultGameObjectInjectionWorld.Dispose();
    }
}

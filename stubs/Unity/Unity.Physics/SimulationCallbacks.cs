// Stand-in for SimulationCallbacks (com.unity.physics): hooks into the step's phases; plain, nothing registers any.
namespace Unity.Physics
{
    public class SimulationCallbacks
    {
        public void Clear()
        {
        }
    }
}

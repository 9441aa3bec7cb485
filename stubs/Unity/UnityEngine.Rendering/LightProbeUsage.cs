// Stand-in for UnityEngine.Rendering.LightProbeUsage (engine rendering): how a draw is lit by light probes.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
    }
}

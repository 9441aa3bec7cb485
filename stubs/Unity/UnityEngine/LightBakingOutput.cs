// Stand-in for UnityEngine.LightBakingOutput (engine rendering): plain; whether a light was baked.
namespace UnityEngine
{
    public struct LightBakingOutput
    {
        public bool isBaked;
    }
}

// Stand-in for PlayableAsset (engine core): an asset that makes playables; its duration is endless unless a subclass says otherwise.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration => double.PositiveInfinity;
    }
}

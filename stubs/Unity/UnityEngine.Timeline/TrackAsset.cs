// Stand-in for TrackAsset (Timeline package): a track of a timeline, plain; keeps its clips.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
    }
}

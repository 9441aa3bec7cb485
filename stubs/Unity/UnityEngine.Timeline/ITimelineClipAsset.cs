// Stand-in for ITimelineClipAsset (Timeline package): a clip asset that names what its clips can do.
namespace UnityEngine.Timeline
{
    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }
}

// Stand-in for ITimelineClipAsset (Timeline package): a clip asset that names its capabilities.

namespace UnityEngine.Timeline
{
    public interface ITimelineClipAsset
    {
    }
}

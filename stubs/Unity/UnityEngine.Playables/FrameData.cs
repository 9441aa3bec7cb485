// Stand-in for FrameData (engine core): the frame a playable is processed in, plain.
namespace UnityEngine.Playables
{
    public struct FrameData
    {
    }
}

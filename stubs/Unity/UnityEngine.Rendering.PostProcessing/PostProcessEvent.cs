// Stand-in for PostProcessEvent (post-processing package): where in the stack an effect runs.
namespace UnityEngine.Rendering.PostProcessing
{
    public enum PostProcessEvent
    {
        BeforeTransparent = 0,
        BeforeStack = 1,
        AfterStack = 2
    }
}

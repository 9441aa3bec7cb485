// Stand-in for ITimeControl (Timeline package): an object a control track drives in time.

namespace UnityEngine.Timeline
{
    public interface ITimeControl
    {
    }
}

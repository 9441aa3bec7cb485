// Stand-in for ITimeControl (Timeline package): an object that a control track drives in time.
namespace UnityEngine.Timeline
{
    public interface ITimeControl
    {
        void SetTime(double time);

        void OnControlTimeStart();

        void OnControlTimeStop();
    }
}

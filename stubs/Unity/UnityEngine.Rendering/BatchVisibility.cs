// Stand-in for UnityEngine.Rendering.BatchVisibility (engine rendering): plain; which slice of the visible indices a batch owns and how many of its instances are visible.
namespace UnityEngine.Rendering
{
    public struct BatchVisibility
    {
        public int offset;
        public int instancesCount;
        public int visibleCount;
    }
}

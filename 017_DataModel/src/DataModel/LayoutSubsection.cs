/*
 * An immutable pair of first and last layout indices. The constructor stores both exactly as
 * given, without checking their order.
 */
using Unity.Burst;

namespace DataModel
{
    [BurstCompile]
    public readonly struct LayoutSubsection
    {
        public readonly int FirstLayoutIndex;
        public readonly int LastLayoutIndex;

        public LayoutSubsection(int firstLayoutIndex, int lastLayoutIndex)
        {
            FirstLayoutIndex = firstLayoutIndex;
            LastLayoutIndex = lastLayoutIndex;
        }
    }
}

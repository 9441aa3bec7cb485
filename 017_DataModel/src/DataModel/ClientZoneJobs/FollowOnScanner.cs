/*
 * Called with the final layouts by several jobs; its body does nothing.
 */
using Unity.Burst;
using Unity.Collections;

namespace DataModel.ClientZoneJobs
{
    [BurstCompile]
    internal static class FollowOnScanner
    {
        public static void AssertValid(NativeArray<PlaceableLayout> layouts)
        {
        }
    }
}

/*
 * Picks the cube face a position points at, numbered 0 to 5 as two per axis, using the component
 * with the largest magnitude.
 */
using Unity.Burst;
using Unity.Mathematics;

namespace Bounce.Mathematics
{
    public class CubeMap
    {
        [BurstCompile]
        public static unsafe int PosToFace(float3 pos)
        {
            int* indexes = stackalloc int[] {0, 2, 4};
            var absPos = math.abs(pos);
            var (isX, isY, isZ) = (absPos >= absPos.yxx & absPos >= absPos.zzy);
            var positive = pos > 0;
            // Ties go to x, then y. For example, (1,-3,2) picks y, which is not positive, so the
            // result is 2|1 = 3.
            var axis = isX ? 0 : isY ? 1 : isZ ? 2 : 0;
            return positive[axis] ? indexes[axis] : indexes[axis] | 1;
        }
    }
}

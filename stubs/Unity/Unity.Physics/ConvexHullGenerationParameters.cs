// Stand-in for ConvexHullGenerationParameters (com.unity.physics): settings for building a hull; plain values (the stand-in hull keeps every point).
namespace Unity.Physics
{
    public struct ConvexHullGenerationParameters
    {
        public float SimplificationTolerance;
        public float BevelRadius;
        public float MinimumAngle;

        public static readonly ConvexHullGenerationParameters Default = new ConvexHullGenerationParameters
        {
            SimplificationTolerance = 0.015f,
            BevelRadius = 0.05f,
            MinimumAngle = 2.5f * (float)System.Math.PI / 180f
        };
    }
}

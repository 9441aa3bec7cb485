/*
 * Holds a board's water settings as an immutable value with a single named default.
 */
namespace LegacyDataModel.Beta
{
    public readonly struct WaterState
    {
        public readonly int WaterKind;
        public readonly float WaterDepth;
        public readonly float WaterFogFactor;
        
        private WaterState(int waterKind, float waterDepth, float waterFogFactor)
        {
            WaterKind = waterKind;
            WaterDepth = waterDepth;
            WaterFogFactor = waterFogFactor;
        }

        /// <summary>
        /// Used when upgrading a board to version 3; unlike default(WaterState), depth and fog
        /// factor are -1.
        /// </summary>
        public static readonly WaterState Default = new WaterState(0, -1f, -1f);
    }
}

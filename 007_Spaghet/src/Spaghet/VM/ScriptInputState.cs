/*
 * An immutable snapshot of position, Euler rotation and local scale, taken once for the placeable
 * and once for the asset. All six values are set in the constructor and cannot change afterward.
 */
using Bounce.Unmanaged;
using Unity.Mathematics;

namespace Spaghet.VM
{
    public readonly struct ScriptInputState
    {
        public readonly float3 WorldPositionOfPlaceable;
        public readonly float3 WorldRotationEulerOfPlaceable;
        public readonly float3 LocalScaleOfPlaceable;
        
        public readonly float3 WorldPositionOfAsset;
        public readonly float3 WorldRotationEulerOfAsset;
        public readonly float3 LocalScaleOfAsset;

        /// <summary>
        /// Parameters follow the field order: the three placeable values come first, then the three
        /// asset values.
        /// </summary>
        public ScriptInputState(
            float3 worldPositionOfPlaceable, 
            float3 worldRotationEulerOfPlaceable,
            float3 localScaleOfPlaceable,
            float3 worldPositionOfAsset, 
            float3 worldRotationEulerOfAsset,
            float3 localScaleOfAsset
        )
        {
            WorldPositionOfPlaceable = worldPositionOfPlaceable;
            WorldRotationEulerOfPlaceable = worldRotationEulerOfPlaceable;
            LocalScaleOfPlaceable = localScaleOfPlaceable;
            WorldPositionOfAsset = worldPositionOfAsset;
            WorldRotationEulerOfAsset = worldRotationEulerOfAsset;
            LocalScaleOfAsset = localScaleOfAsset;
        }
    }
}

/*
 * Immutable op value whose only content is the NGuid HideVolumeId, set at construction.
 */
using Bounce.Unmanaged;

namespace DataModel
{
    public readonly struct RemoveHideVolumeOp
    {
        public readonly NGuid HideVolumeId;

        public RemoveHideVolumeOp(NGuid hideVolumeId)
        {
            HideVolumeId = hideVolumeId;
        }
    }
}

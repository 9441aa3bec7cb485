/*
 * Immutable op value carrying one whole HideVolume, given to the constructor.
 */
namespace DataModel
{
    public readonly struct SetHideVolumeStateOp
    {
        public readonly HideVolume Volume;

        public SetHideVolumeStateOp(HideVolume volume)
        {
            Volume = volume;
        }
    }
}

namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// Packed slab record of an internal content pack, beside the placeable, creature and music
    /// records.
    /// </summary>
    public struct SlabDataV0
    {
        public ContentGuid Id;
        public BSR.String Name;
    }
}

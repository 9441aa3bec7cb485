namespace DataModel
{
    /// <summary>
    /// One bit per sector of a sub-board, bit n for the sector whose SectorId value is n.
    /// </summary>
    public struct SectorsMask
    {
        public ulong Bits;

        public SectorsMask(ulong bits)
        {
            Bits = bits;
        }

        public static SectorsMask operator |(SectorsMask a, SectorsMask b) => new SectorsMask(a.Bits | b.Bits);
    }
}

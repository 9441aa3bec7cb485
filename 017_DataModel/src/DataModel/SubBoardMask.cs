namespace DataModel
{
    /// <summary>
    /// The sectors of one sub-board that a caller is interested in.
    /// </summary>
    public struct SubBoardMask
    {
        public SubBoardId SubBoardId;
        public SectorsMask Sectors;
    }
}

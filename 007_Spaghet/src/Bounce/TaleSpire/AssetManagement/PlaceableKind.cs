namespace Bounce.TaleSpire.AssetManagement
{
    /// <summary>
    /// A close relative to <see cref="ObjectKind"/>.
    /// Do NOT confuse with <see cref="DbContentKind"/>
    /// </summary>
    public enum PlaceableKind : byte
    {
        /// <summary>
        /// Unknown is 0, so a zero-filled value reads as Unknown.
        /// </summary>
        Unknown,
        Tile,
        Prop,
        Symmetric,
        Plain,
    }
}

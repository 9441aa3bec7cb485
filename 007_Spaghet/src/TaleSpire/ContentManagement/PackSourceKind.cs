namespace TaleSpire.ContentManagement
{
    /// <summary>
    /// This helps identify if we have built in assets, or simply user generated stuff
    /// </summary>
    public enum PackSourceKind : ushort
    {
        /// <summary>
        /// Invalid is 0, so a zero-filled value reads as Invalid. Values are stored, so append new
        /// kinds only.
        /// </summary>
        Invalid,
        Internal,
        BrHeroForge,
        Unknown,
        Unmanaged,
        BrModIo,
        Repository,
        Https,
        Injected,
        BrEldritchFoundry,
        BrTitanCraft
    }
}

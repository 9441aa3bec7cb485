namespace TaleSpire.ContentManagement
{
    /// <summary>
    /// The kind of a <see cref="ContentRef"/>
    /// </summary>
    public enum ContentRefKind : ushort
    {
        /// <summary>
        /// The value of the ContentRef is the hash Id of a content
        /// </summary>
        ContentId = 0,

        /// <summary>
        /// The value of the ContentRef is the hash Id of an Atlas Region
        /// </summary>
        AtlasRegion = 1
    }
}

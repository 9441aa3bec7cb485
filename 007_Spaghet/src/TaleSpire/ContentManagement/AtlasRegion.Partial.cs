namespace TaleSpire.ContentManagement {
	public readonly partial struct AtlasRegion {
		/// <summary>
		/// Hex lengths of the region's two ushort pairs in a content address fragment: the index
		/// (Left, Bottom) and the dimension (Width, Height), 8 characters each.
		/// </summary>
		public const int indexHexStrLen = 8;
		public const int dimensionHexStrLen = 8;
	}
}

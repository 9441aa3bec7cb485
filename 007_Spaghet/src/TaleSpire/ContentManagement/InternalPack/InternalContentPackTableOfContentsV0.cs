/*
 * Table of contents for an internal pack, held as BSR arrays: asset ids with bundle and asset
 * paths, and icon ids with atlas paths and icon regions.
 */
using BSR;
using System.Runtime.CompilerServices;

namespace TaleSpire.ContentManagement.InternalPack
{
	public struct InternalContentPackTableOfContentsV0
	{
		public Array<ContentGuid> AssetIds;
		public Array<String> BundlePaths;
		public Array<String> AssetPaths;
		public Array<ContentGuid> IconIds;
		public Array<String> AtlasPaths;
		public Array<AtlasRegion> IconRegions;
	}
}

/*
 * Root of an internal pack index, read by InternalContentPackIndexUtils.ReadRoot. It points to the
 * db entries and table of contents, holds arrays per content kind, and has two atlas cache sets,
 * 128 and 512.
 */
using BSR;
using System.Runtime.CompilerServices;
using Bounce.TaleSpire.AssetManagement;

namespace TaleSpire.ContentManagement.InternalPack
{
	public struct InternalContentPackV0
	{
		public String Name;
		public Ptr<PackDbEntriesV0> DbEntries;
		public Ptr<InternalContentPackTableOfContentsV0> TableOfContents;
		public Array<PlaceableDataV0> Placeables;
		public Array<MorphDataV0> Creatures;
		public Array<MusicDataV0> Music;
		public Array<SlabDataV0> Slabs;
		public Array<AtlasCacheInfoV0> AtlasCacheInfo128;
		public Array<AtlasCacheInfoV0> AtlasCacheInfo512;
	}
}

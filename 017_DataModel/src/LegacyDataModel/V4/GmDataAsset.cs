/*
 * Groups the GM blocks read from a board stream into one list per block kind. The board then
 * merges these lists into its GM block dictionary.
 */
using System;
using System.Collections.Generic;
using static BrSerialize;

namespace LegacyDataModel.V4
{
    /// <summary>
    ///     Game Master Data (Boardtools)
    ///     <para>New For Version 3</para>
    /// </summary>
    public class GmDataAsset
    {
        /// <summary>
        /// Each list starts empty and is replaced when the data is read.
        /// </summary>
        public List<AtmosphereBlock>       AtmosphereBlocks = new List<AtmosphereBlock>();
        public List<MarkerBlock>           MarkerBlocks     = new List<MarkerBlock>();
        public List<TextBlock>             TextBlocks       = new List<TextBlock>();
        public List<CinematicBlock>        CinematicBlocks  = new List<CinematicBlock>();

        /// <summary>
        /// Reads four collections back to back in a fixed order: atmosphere, marker, text, then
        /// cinematic blocks. Each element goes through its type's own DeserializeAndAdvance, so
        /// this order must match the stream.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out GmDataAsset val)
        {
            val = new GmDataAsset();
            reader.ReadCollectionOfBrSerializable( new BrSerializeHelpers.BrDeserializer<AtmosphereBlock>( AtmosphereBlock.DeserializeAndAdvance ),    out val.AtmosphereBlocks );
            reader.ReadCollectionOfBrSerializable( new BrSerializeHelpers.BrDeserializer<MarkerBlock>( MarkerBlock.DeserializeAndAdvance ),         out val.MarkerBlocks );
            reader.ReadCollectionOfBrSerializable( new BrSerializeHelpers.BrDeserializer<TextBlock>( TextBlock.DeserializeAndAdvance ),             out val.TextBlocks );
            reader.ReadCollectionOfBrSerializable( new BrSerializeHelpers.BrDeserializer<CinematicBlock>( CinematicBlock.DeserializeAndAdvance ),  out val.CinematicBlocks );
        }

    }//end class

}//end namespace

/*
 * V4 GM (boardtools) block types: atmosphere, marker, text and cinematic blocks. Each has a
 * position and a static reader that fills its fields in a fixed stream order. None of them can be
 * written back, because the shared Serialize always throws.
 */
using System;
using System.Collections.Generic;
using static BrSerialize;
using Unity.Mathematics;
using Bounce.Unmanaged;
using UnityEngine;

namespace LegacyDataModel.V4
{
    /// <summary>
    /// Common base so the board can keep every block kind in one dictionary and ask any of them for
    /// a position.
    /// </summary>
    public abstract class GmBlock : IBrSerializable
    {
        public abstract float3 GetPosition();
        /// <summary>
        /// Always throws; these legacy blocks can be read but never written.
        /// </summary>
        public void Serialize(Writer writer) => throw new NotImplementedException( "Legacy not cannot be serialized" );
    }

    public class AtmosphereBlock : GmBlock
    {
        public NGuid              Id;
        public float3             Position;
        public NGuid              Content;
        public AtmosphereData     Data;

        public override float3 GetPosition() { return Position; }


        /// <summary>
        /// Field order in the stream: id, position, content guid, then atmosphere data.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out AtmosphereBlock val)
        {
            val = new AtmosphereBlock();
            reader.Read( out val.Id );
            reader.Read( out val.Position );
            reader.Read( out val.Content );
            reader.Read( out val.Data );
        }
    }

    public class MarkerBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public float Height;
        public string Name;

        public override float3 GetPosition() { return Position; }

        /// <summary>
        /// Field order in the stream: id, position, height, then the name string.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out MarkerBlock val)
        {
            val = new MarkerBlock();
            reader.Read( out val.Id );
            reader.Read( out val.Position );
            reader.Read( out val.Height );
            reader.ReadString( out val.Name );

        }
    }


    public class TextBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public string Text;

        public override float3 GetPosition() { return Position; }


        /// <summary>
        /// Field order in the stream: id, position, then the text string.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out TextBlock val)
        {
            val = new TextBlock();
            reader.Read( out val.Id );
            reader.Read( out val.Position );
            reader.ReadString( out val.Text );

        }
    }


    public class CinematicBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;

        /// <summary>
        /// Starts empty for code that builds a block directly; DeserializeAndAdvance replaces it
        /// with the list read from the stream.
        /// </summary>
        public List<CutsceneData> Cutscenes = new List<CutsceneData>();

        public override float3 GetPosition() { return Position; }


        public static void DeserializeAndAdvance(Reader reader, out CinematicBlock val)
        {
            val = new CinematicBlock();
            reader.Read( out val.Id );
            reader.Read( out val.Position );
            reader.ReadCollection( out val.Cutscenes );
        }
    }//end class

}//end namespace

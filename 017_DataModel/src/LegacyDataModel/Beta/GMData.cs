/*
 * Holds the GM block types stored with a board and the containers that read them, one container
 * per GM data version. Each container reads four lists in a fixed order, atmosphere, marker, text
 * and cinematic blocks, calling each block type's DeserializeAndAdvance for every element. Only
 * the atmosphere block type changes between versions; marker, text and cinematic blocks use the
 * same reader in all three. Atmosphere blocks carry upgrade constructors from V0 to V1 and V1 to
 * V2, which Board uses when raising a board's version. The block types can only be read: Serialize
 * on any of them throws.
 */
using System;
using System.Collections.Generic;
using static BrSerialize;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Mathematics;

// This file holds the definitions of all GMBlocks that are stored with the file for the board state
namespace LegacyDataModel.Beta
{
    /// <summary>
    /// Both constructors set IsValid to true, so only a default or zero-filled value reports false;
    /// the field is readonly and cannot be changed afterwards.
    /// </summary>
    public struct CutsceneData
    {
        public readonly bool IsValid;
        public NGuid Guid;
        public float3 Position;
        public float TiltEuler;
        public float RotationEuler;
        public float Zoom;
        public float HidePlaneHeight;

        public CutsceneData(NGuid guid, float3 pos, float tilt, float rotation, float zoom, float hidePlaneHeight)
        {
            this.IsValid = true;
            this.Guid = guid;
            this.Position = pos;
            this.RotationEuler = rotation;
            this.TiltEuler = tilt;
            this.Zoom = zoom;
            this.HidePlaneHeight = hidePlaneHeight;
        }

        /// <summary>
        /// Creates a new random id for each call, so two cutscenes built with identical arguments
        /// still get different Guids.
        /// </summary>
        public CutsceneData(float3 pos, float tilt, float rotation, float zoom, float hidePlaneHeight)
        {
            this.IsValid = true;
            this.Guid = new NGuid(System.Guid.NewGuid());
            this.Position = pos;
            this.RotationEuler = rotation;
            this.TiltEuler = tilt;
            this.Zoom = zoom;
            this.HidePlaneHeight = hidePlaneHeight;
        }
    }

#region ================ Blocks: Start ================
    /// <summary>
    /// Serialize always throws InvalidOperationException, so these blocks can be read but never
    /// written.
    /// </summary>
    public abstract class GmBlock : IBrSerializable
    {
        public void Serialize(Writer writer) => throw new InvalidOperationException("Legacy not cannot be serialized");
    }

    public class AtmosphereBlockV0 : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public NGuid Content;
        public AtmosphereDataV0 Data;

        /// <summary>
        /// Reads Id, Position, Content and Data in that order; the same order is used by the V1 and
        /// V2 readers with their own data type.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out AtmosphereBlockV0 val)
        {
            val = new AtmosphereBlockV0();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.Read(out val.Content);
            reader.Read(out val.Data);
        }
    }

    public class AtmosphereBlockV1 : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public NGuid Content;
        public AtmosphereDataV1 Data;

        /// <summary>
        /// Private so that outside code builds a V1 block only by upgrading a V0 block;
        /// DeserializeAndAdvance uses it to create the empty block it fills.
        /// </summary>
        private AtmosphereBlockV1() { }

        /// <summary>
        /// Copies id, position and content unchanged and upgrades the data, which gives it
        /// fogMultiplier 0.5.
        /// </summary>
        public AtmosphereBlockV1(AtmosphereBlockV0 v0)
        {
            Id = v0.Id;
            Position = v0.Position;
            Content = v0.Content;
            Data = new AtmosphereDataV1(v0.Data);
        }

        public static void DeserializeAndAdvance(Reader reader, out AtmosphereBlockV1 val)
        {
            val = new AtmosphereBlockV1();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.Read(out val.Content);
            reader.Read(out val.Data);
        }
    }

    public class AtmosphereBlockV2 : GmBlock, IBrSerializable
    {
        public NGuid Id;
        public float3 Position;
        public NGuid Content;
        public AtmosphereDataV2 Data;

        public AtmosphereBlockV2()
        {
        }
        
        public AtmosphereBlockV2(AtmosphereBlockV1 v1)
        {
            Id = v1.Id;
            Position = v1.Position;
            Content = v1.Content;
            // The data upgrade adds water kind 0, water depth and fog factor -1 and exposure 1.
            Data = new AtmosphereDataV2(v1.Data);
        }
        
        public static void DeserializeAndAdvance(Reader reader, out AtmosphereBlockV2 val)
        {
            val = new AtmosphereBlockV2();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.Read(out val.Content);
            reader.Read(out val.Data);
        }
    }

    public class MarkerBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public float Height;
        public string Name;

        /// <summary>
        /// The name is read with ReadString after the three plain values, as the stream keeps this
        /// order.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out MarkerBlock val)
        {
            val = new MarkerBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.Read(out val.Height);
            reader.ReadString(out val.Name);
        }
    }

    public class TextBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        public string Text;

        public static void DeserializeAndAdvance(Reader reader, out TextBlock val)
        {
            val = new TextBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.ReadString(out val.Text);
        }
    }

    public class CinematicBlock : GmBlock
    {
        public NGuid Id;
        public float3 Position;
        /// <summary>
        /// The initial empty list is replaced by the one ReadCollection returns when the block is
        /// read.
        /// </summary>
        public List<CutsceneData> Cutscenes = new List<CutsceneData>();

        public static void DeserializeAndAdvance(Reader reader, out CinematicBlock val)
        {
            val = new CinematicBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.ReadCollection(out val.Cutscenes);
        }
    }
#endregion ================ Blocks: End ================

    /// <summary>
    /// The list initializers give empty lists to a container built directly, but
    /// DeserializeAndAdvance replaces all four with the lists it reads.
    /// </summary>
    public class GmDataAssetV0
    {
        public List<AtmosphereBlockV0> AtmosphereBlocks               = new List<AtmosphereBlockV0>();
        public List<MarkerBlock>   MarkerBlocks     = new List<MarkerBlock>();
        public List<TextBlock>     TextBlocks       = new List<TextBlock>();
        public List<CinematicBlock> CinematicBlocks  = new List<CinematicBlock>();

        /// <summary>
        /// Reads the four lists back to back; each list's elements are read by the block type's
        /// DeserializeAndAdvance passed in as a delegate.
        /// </summary>
        public static void DeserializeAndAdvance(Reader reader, out GmDataAssetV0 val)
        {
            val = new GmDataAssetV0();
            reader.ReadCollectionOfBrSerializable(AtmosphereBlockV0.DeserializeAndAdvance, out val.AtmosphereBlocks);
            reader.ReadCollectionOfBrSerializable(MarkerBlock.DeserializeAndAdvance, out val.MarkerBlocks);
            reader.ReadCollectionOfBrSerializable(TextBlock.DeserializeAndAdvance, out val.TextBlocks);
            reader.ReadCollectionOfBrSerializable(CinematicBlock.DeserializeAndAdvance, out val.CinematicBlocks);
        }

    }

    /// <summary>
    /// Same as GmDataAssetV0 except that atmosphere blocks are read as V1 blocks.
    /// </summary>
    public class GmDataAssetV1
    {
        public List<AtmosphereBlockV1> AtmosphereBlocks               = new List<AtmosphereBlockV1>();
        public List<MarkerBlock>   MarkerBlocks     = new List<MarkerBlock>();
        public List<TextBlock>     TextBlocks       = new List<TextBlock>();
        public List<CinematicBlock> CinematicBlocks  = new List<CinematicBlock>();

        public static void DeserializeAndAdvance(Reader reader, out GmDataAssetV1 val)
        {
            val = new GmDataAssetV1();
            reader.ReadCollectionOfBrSerializable(AtmosphereBlockV1.DeserializeAndAdvance, out val.AtmosphereBlocks);
            reader.ReadCollectionOfBrSerializable(MarkerBlock.DeserializeAndAdvance, out val.MarkerBlocks);
            reader.ReadCollectionOfBrSerializable(TextBlock.DeserializeAndAdvance, out val.TextBlocks);
            reader.ReadCollectionOfBrSerializable(CinematicBlock.DeserializeAndAdvance, out val.CinematicBlocks);
        }
    }
    
    /// <summary>
    /// Same as GmDataAssetV1 except that atmosphere blocks are read as V2 blocks.
    /// </summary>
    public class GmDataAssetV2
    {
        public List<AtmosphereBlockV2> AtmosphereBlocks               = new List<AtmosphereBlockV2>();
        public List<MarkerBlock>   MarkerBlocks     = new List<MarkerBlock>();
        public List<TextBlock>     TextBlocks       = new List<TextBlock>();
        public List<CinematicBlock> CinematicBlocks  = new List<CinematicBlock>();

        public static void DeserializeAndAdvance(Reader reader, out GmDataAssetV2 val)
        {
            val = new GmDataAssetV2();
            reader.ReadCollectionOfBrSerializable(AtmosphereBlockV2.DeserializeAndAdvance, out val.AtmosphereBlocks);
            reader.ReadCollectionOfBrSerializable(MarkerBlock.DeserializeAndAdvance, out val.MarkerBlocks);
            reader.ReadCollectionOfBrSerializable(TextBlock.DeserializeAndAdvance, out val.TextBlocks);
            reader.ReadCollectionOfBrSerializable(CinematicBlock.DeserializeAndAdvance, out val.CinematicBlocks);
        }
    }

    public struct HideVolume : IEquatable<HideVolume>
    {
        public NGuid Id;
        public UnityEngine.Bounds Bounds;
        public byte State;

        public override bool Equals(object other) => other is HideVolume && Equals((HideVolume)other);
        /// <summary>
        /// Two hide volumes are equal only if State, Bounds and Id all match; the hash combines the
        /// same three fields, so it agrees with Equals.
        /// </summary>
        public bool Equals(HideVolume other) => State == other.State && Bounds == other.Bounds && Id == other.Id;
        public override int GetHashCode() => Bounce.Unmanaged.HashCode.Combine(Id, Bounds, State);
        public static bool operator ==(HideVolume lhs, HideVolume rhs) => lhs.Equals(rhs);
        public static bool operator !=(HideVolume lhs, HideVolume rhs) => !lhs.Equals(rhs);
    }
}

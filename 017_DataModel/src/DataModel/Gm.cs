using static BrSerialize; 
using Unity.Mathematics; 
using System; 
using System.Collections.Generic;
using System.Runtime.CompilerServices; 
using Bounce.Unmanaged;
using Unity.Collections; 
using Unity.Entities; 
using Unity.Jobs;
#if UNITY_EDITOR
using UnityEditor;
#endif


namespace DataModel
{
    public abstract class GmBlock
    {
        public uint Version;
        public abstract NGuid GetId();

        public abstract float3 GetPosition();
    }

    public class AtmosphereBlock : GmBlock, IBrSerializable
    {
        public NGuid Id;
        public float3 Position;
        public NGuid Content;
        public AtmosphereData Data; 

        public override NGuid GetId() { return Id; } 
        public override float3 GetPosition() { return Position; } 

        public void Serialize(Writer writer)
        {
            writer.Write(Id);
            writer.Write(Position);
            writer.Write(Content); 
            writer.Write(Data); 
            writer.Write(Version); 
        }

        public static void DeserializeAndAdvance(Reader reader, out AtmosphereBlock val)
        {
            val = new AtmosphereBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.Read(out val.Content);
            reader.Read(out val.Data); 
            reader.Read(out val.Version); 
        }
    }

    public static class LegacyMarkerBlock
    {
        public static void AdvancePastMarker(Reader reader)
        {
            reader.Read(out NGuid id); 
            reader.Read(out float3 position);
            reader.Read(out float size); 
            reader.ReadString(out string content); 
            reader.Read(out uint version); 
        }
    }

    public class TextBlock : GmBlock, IBrSerializable
    {
        public NGuid Id;
        public float3 Position;
        public string Text;

        public override NGuid GetId() { return Id; } 
        public override float3 GetPosition() { return Position; } 

        public void Serialize(Writer writer)
        {
            writer.Write(Id);
            writer.Write(Position);
            writer.WriteString(Text); 
            writer.Write(Version); 
        }

        public static void DeserializeAndAdvance(Reader reader, out TextBlock val)
        {
            val = new TextBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.ReadString(out val.Text); 
            reader.Read(out val.Version);
        }
    }

    public class CinematicBlock : GmBlock, IBrSerializable
    {
        public NGuid Id;
        public float3 Position;
        public List<CutsceneData> Cutscenes = new List<CutsceneData>(); 

        public override NGuid GetId() { return Id; } 
        public override float3 GetPosition() { return Position; } 

        public void Serialize(Writer writer)
        {
            writer.Write(Id);
            writer.Write(Position);
            writer.WriteCollection(Cutscenes); 
            writer.Write(Version); 
        }

        public static void DeserializeAndAdvance(Reader reader, out CinematicBlock val)
        {
            val = new CinematicBlock();
            reader.Read(out val.Id);
            reader.Read(out val.Position);
            reader.ReadCollection(out val.Cutscenes); 
            reader.Read(out val.Version);
        }
    }
    
    public class GmDataAsset : IBrSerializable
    {
        public static GmDataAsset Create(Dictionary<NGuid, GmBlock> gmBlocks, NativeHashSet<NGuid> ids)
        {
            var asset = new GmDataAsset
            {
                AtmosphereBlocks = new List<AtmosphereBlock>(),
                TextBlocks = new List<TextBlock>(),
                CinematicBlocks = new List<CinematicBlock>(),
            };

            var it = ids.GetEnumerator();
            while (it.MoveNext())
            {
                var id = it.Current;
                if (gmBlocks.TryGetValue(id, out var val))
                {
                    switch (val)
                    {
                        case AtmosphereBlock atmosphere:
                            asset.AtmosphereBlocks.Add(atmosphere);
                            break;
                        case TextBlock text:
                            asset.TextBlocks.Add(text);
                            break;
                        case CinematicBlock cine:
                            asset.CinematicBlocks.Add(cine);
                            break;
                    }
                }
            }

            return asset; 
        }

        public void Serialize(Writer writer)
        {
            BrSerializeHelpers.SerializeAndAppend(writer, AtmosphereBlocks);
            WriteLegacyMarkerData(writer); 
            BrSerializeHelpers.SerializeAndAppend(writer, TextBlocks);
            BrSerializeHelpers.SerializeAndAppend(writer, CinematicBlocks);
        }

        public static void DeserializeAndAdvance(Reader reader, out GmDataAsset val)
        {
            val = new GmDataAsset();
            reader.ReadCollectionOfBrSerializable<AtmosphereBlock>(AtmosphereBlock.DeserializeAndAdvance, out val.AtmosphereBlocks); 
            AdvancePastLegacyMarkers(reader); 
            reader.ReadCollectionOfBrSerializable<TextBlock>(TextBlock.DeserializeAndAdvance, out val.TextBlocks); 
            reader.ReadCollectionOfBrSerializable<CinematicBlock>(CinematicBlock.DeserializeAndAdvance, out val.CinematicBlocks); 
        }

        private static void WriteLegacyMarkerData(Writer writer)
        {
            // We delete all markers upon saving. 
            // This function was added after an existing Serialize function, so for backwards compatibility's sake,
            // we tack it on the middle and serialize an empty list.
            writer.Write(0);
        }

        private static void AdvancePastLegacyMarkers(Reader reader)
        {
            // As above: When there were markers, we wrote the number of markers as an Int32,
            // followed by a serialized list of markers. We need to advance past that data so that the 
            // code running afterwards can assume it is on track. 
            reader.Read(out int markerCount); 
            
            // This is actually an invalid value. mostly for completeness, handle it gracefully. 
            if (markerCount == -1)
            {
                return; 
            }

            for (int i = 0; i < markerCount; ++i)
            {
                LegacyMarkerBlock.AdvancePastMarker(reader); 
            }
        }

        private List<AtmosphereBlock> AtmosphereBlocks = new List<AtmosphereBlock>();
        private List<TextBlock> TextBlocks = new List<TextBlock>();
        private List<CinematicBlock> CinematicBlocks = new List<CinematicBlock>();

        public bool RegisterGmBlocksWithBoard(Board board, bool markModified)
        {
            bool didReject = false; 
            
            foreach (var b in AtmosphereBlocks)
            {
                if (board.TryGetGmBlock(b.Id, out var existing) && existing.Version >= b.Version)
                {
                    didReject = true; 
                    continue; 
                }

                board.ApplyBlock(b, true, markModified);
            }

            foreach (var t in TextBlocks)
            {
                if (board.TryGetGmBlock(t.Id, out var existing) && existing.Version >= t.Version)
                {
                    didReject = true;
                    continue;
                }
                
                board.ApplyBlock(t, true, markModified);
            }

            foreach (var c in CinematicBlocks)
            {
                if (board.TryGetGmBlock(c.Id, out var existing) && existing.Version >= c.Version)
                {
                    didReject = true;
                    continue;
                }
                
                board.ApplyBlock(c, true, markModified);
            }

            return didReject; 
        }

    }
}

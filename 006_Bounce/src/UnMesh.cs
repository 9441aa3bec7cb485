/*
 * Describes a mesh asset as plain data: a name, a compression choice, overall bounds and an array
 * of meshes. Each mesh holds vertex attribute declarations, raw vertex bytes per stream, raw index
 * bytes and sub-mesh descriptors. The nested enums give their own numeric values, starting at
 * zero, independent of Unity's, and the descriptor structs convert between them and Unity's
 * rendering types through explicit switches. Any value without a mapping makes a conversion throw
 * ArgumentOutOfRangeException, in both directions.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Bounds = UnityEngine.Bounds;

public struct UnMesh
{
    //
    // Name
    //

    public BSR.String Name;

    //
    // Data compression
    //

    public Compression DataCompression;
    /// <summary>
    /// None is the first member, so it is also the value a default-initialized UnMesh carries in
    /// DataCompression.
    /// </summary>
    public enum Compression
    {
        None,
        MiniZ,
    }

    //
    // Bounds
    //

    public Bounds Bounds;

    //
    // Meshes
    //

    public BSR.Array<Mesh> Meshes;

    /// <summary>
    /// Inside UnMesh the names IndexFormat, VertexAttributeDescriptor and SubMeshDescriptor resolve
    /// to the nested types below, not to the UnityEngine.Rendering types, so the fields here hold
    /// this file's versions.
    /// </summary>
    public struct Mesh
    {
        // Number of vertexes.
        public int VertexCount;

        // Declaration of vertex attributes
        public BSR.Array<VertexAttributeDescriptor> VertexAttributes;

        // Vertex stream data.
        // Length should be equal to the count of vertex streams.
        public BSR.Array<BSR.Array<byte>> VertexStreamsData;

        // Index buffer data.
        public int IndexCount;
        /// <summary>
        /// This is the nested two-member enum below; no conversion to Unity's index format is
        /// defined in this struct.
        /// </summary>
        public IndexFormat IndexFormat;
        public BSR.Array<byte> IndexData;

        // Descriptor of sub meshes.
        public BSR.Array<SubMeshDescriptor> SubMeshes;
    }

    /// <summary>
    /// UInt16 is the first member, so an index format left at its default value is UInt16.
    /// </summary>
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }

    /// <summary>
    /// Immutable vertex attribute declaration whose Stream value is kept alongside the attribute,
    /// type and dimension; neither constructor checks Dimension or Stream.
    /// </summary>
    public readonly struct VertexAttributeDescriptor
    {
        public readonly VertexAttribute Attribute;
        public readonly VertexAttributeType Type;
        public readonly int Dimension;
        public readonly int Stream;

        /// <summary>
        /// Builds a descriptor directly from this file's enums, so no mapping is done and no
        /// exception is possible.
        /// </summary>
        public VertexAttributeDescriptor(VertexAttribute attribute, VertexAttributeType type,
          int dimension, int stream)
        {
            Attribute = attribute;
            Type = type;
            Dimension = dimension;
            Stream = stream;
        }

        /// <summary>
        /// The attribute parameter is fully qualified because the unqualified VertexAttribute names
        /// the nested enum here.
        /// </summary>
        public VertexAttributeDescriptor
          (UnityEngine.Rendering.VertexAttribute attribute,
           VertexAttributeFormat format,
           int dimension, int stream)
        {
            // Each supported Unity attribute maps to the member of the same name; a Unity
            // attribute with no case throws, with the parameter name and offending value in the
            // exception.
            Attribute = attribute switch {
                UnityEngine.Rendering.VertexAttribute.Position    => VertexAttribute.Position,
                UnityEngine.Rendering.VertexAttribute.Normal      => VertexAttribute.Normal,
                UnityEngine.Rendering.VertexAttribute.Tangent     => VertexAttribute.Tangent,
                UnityEngine.Rendering.VertexAttribute.Color       => VertexAttribute.Color,
                UnityEngine.Rendering.VertexAttribute.TexCoord0   => VertexAttribute.TexCoord0,
                UnityEngine.Rendering.VertexAttribute.TexCoord1   => VertexAttribute.TexCoord1,
                UnityEngine.Rendering.VertexAttribute.TexCoord2   => VertexAttribute.TexCoord2,
                UnityEngine.Rendering.VertexAttribute.TexCoord3   => VertexAttribute.TexCoord3,
                UnityEngine.Rendering.VertexAttribute.TexCoord4   => VertexAttribute.TexCoord4,
                UnityEngine.Rendering.VertexAttribute.TexCoord5   => VertexAttribute.TexCoord5,
                UnityEngine.Rendering.VertexAttribute.TexCoord6   => VertexAttribute.TexCoord6,
                UnityEngine.Rendering.VertexAttribute.TexCoord7   => VertexAttribute.TexCoord7,
                UnityEngine.Rendering.VertexAttribute.BlendWeight => VertexAttribute.BlendWeight,
                UnityEngine.Rendering.VertexAttribute.BlendIndices => VertexAttribute.BlendIndices,
                _ => throw new ArgumentOutOfRangeException(nameof(attribute), attribute, null),
            };

            // Formats map by name, for example Unity's Float16 becomes
            // VertexAttributeType.Float16; an unlisted format throws before Dimension and Stream
            // are assigned.
            Type = format switch {
                VertexAttributeFormat.Float32 => VertexAttributeType.Float32,
                VertexAttributeFormat.Float16 => VertexAttributeType.Float16,
                VertexAttributeFormat.UNorm8  => VertexAttributeType.UNorm8,
                VertexAttributeFormat.SNorm8  => VertexAttributeType.SNorm8,
                VertexAttributeFormat.UNorm16 => VertexAttributeType.UNorm16,
                VertexAttributeFormat.SNorm16 => VertexAttributeType.SNorm16,
                VertexAttributeFormat.UInt8   => VertexAttributeType.UInt8,
                VertexAttributeFormat.SInt8   => VertexAttributeType.SInt8,
                VertexAttributeFormat.UInt16  => VertexAttributeType.UInt16,
                VertexAttributeFormat.SInt16  => VertexAttributeType.SInt16,
                VertexAttributeFormat.UInt32  => VertexAttributeType.UInt32,
                VertexAttributeFormat.SInt32  => VertexAttributeType.SInt32,
                _ => throw new ArgumentOutOfRangeException(nameof(format), format, null),
            };

            Dimension = dimension;
            Stream = stream;
        }

        /// <summary>
        /// Reverses the constructor's mappings, so converting a descriptor built from Unity values
        /// back to Unity gives the same attribute, format, dimension and stream; because the
        /// conversion is implicit, an enum value cast from an undefined number throws at the point
        /// of assignment.
        /// </summary>
        public static implicit operator UnityEngine.Rendering.VertexAttributeDescriptor
          (VertexAttributeDescriptor src)
        {
            var attrib = src.Attribute switch {
                VertexAttribute.Position     => UnityEngine.Rendering.VertexAttribute.Position,
                VertexAttribute.Normal       => UnityEngine.Rendering.VertexAttribute.Normal,
                VertexAttribute.Tangent      => UnityEngine.Rendering.VertexAttribute.Tangent,
                VertexAttribute.Color        => UnityEngine.Rendering.VertexAttribute.Color,
                VertexAttribute.TexCoord0    => UnityEngine.Rendering.VertexAttribute.TexCoord0,
                VertexAttribute.TexCoord1    => UnityEngine.Rendering.VertexAttribute.TexCoord1,
                VertexAttribute.TexCoord2    => UnityEngine.Rendering.VertexAttribute.TexCoord2,
                VertexAttribute.TexCoord3    => UnityEngine.Rendering.VertexAttribute.TexCoord3,
                VertexAttribute.TexCoord4    => UnityEngine.Rendering.VertexAttribute.TexCoord4,
                VertexAttribute.TexCoord5    => UnityEngine.Rendering.VertexAttribute.TexCoord5,
                VertexAttribute.TexCoord6    => UnityEngine.Rendering.VertexAttribute.TexCoord6,
                VertexAttribute.TexCoord7    => UnityEngine.Rendering.VertexAttribute.TexCoord7,
                VertexAttribute.BlendWeight  => UnityEngine.Rendering.VertexAttribute.BlendWeight,
                VertexAttribute.BlendIndices => UnityEngine.Rendering.VertexAttribute.BlendIndices,
                _ => throw new ArgumentOutOfRangeException(),
            };

            // Any VertexAttributeType outside the twelve listed members throws here, after the
            // attribute has already been mapped.
            var format = src.Type switch {
                VertexAttributeType.Float32 => VertexAttributeFormat.Float32,
                VertexAttributeType.Float16 => VertexAttributeFormat.Float16,
                VertexAttributeType.UNorm8  => VertexAttributeFormat.UNorm8,
                VertexAttributeType.SNorm8  => VertexAttributeFormat.SNorm8,
                VertexAttributeType.UNorm16 => VertexAttributeFormat.UNorm16,
                VertexAttributeType.SNorm16 => VertexAttributeFormat.SNorm16,
                VertexAttributeType.UInt8   => VertexAttributeFormat.UInt8,
                VertexAttributeType.SInt8   => VertexAttributeFormat.SInt8,
                VertexAttributeType.UInt16  => VertexAttributeFormat.UInt16,
                VertexAttributeType.SInt16  => VertexAttributeFormat.SInt16,
                VertexAttributeType.UInt32  => VertexAttributeFormat.UInt32,
                VertexAttributeType.SInt32  => VertexAttributeFormat.SInt32,
                _ => throw new ArgumentOutOfRangeException(),
            };

            // Dimension and Stream pass through unchanged and unchecked.
            return new UnityEngine.Rendering.VertexAttributeDescriptor(attrib, format, src.Dimension, src.Stream);
        }
    }

    /// <summary>
    /// Members take the values 0 through 13 in this order, for example TexCoord0 is 4.
    /// </summary>
    public enum VertexAttribute
    {
        Position,
        Normal,
        Tangent,
        Color,
        TexCoord0,
        TexCoord1,
        TexCoord2,
        TexCoord3,
        TexCoord4,
        TexCoord5,
        TexCoord6,
        TexCoord7,
        BlendWeight,
        BlendIndices
    }

    /// <summary>
    /// Members take the values 0 through 11 in this order, for example UNorm8 is 2.
    /// </summary>
    public enum VertexAttributeType
    {
        Float32,
        Float16,
        UNorm8,
        SNorm8,
        UNorm16,
        SNorm16,
        UInt8,
        SInt8,
        UInt16,
        SInt16,
        UInt32,
        SInt32
    }

    /// <summary>
    /// Immutable sub-mesh record; nothing here checks that its index or vertex ranges fall inside
    /// the owning mesh's buffers.
    /// </summary>
    public readonly struct SubMeshDescriptor
    {
        public readonly Bounds Bounds;
        public readonly Topology Topology;
        public readonly int IndexStart;
        public readonly int IndexCount;
        public readonly int BaseVertex;
        public readonly int FirstVertex;
        public readonly int VertexCount;

        public SubMeshDescriptor(Bounds bounds, Topology topology, int indexStart, int indexCount,
                                 int baseVertex, int firstVertex, int vertexCount)
        {
            Bounds = bounds;
            Topology = topology;
            IndexStart = indexStart;
            IndexCount = indexCount;
            BaseVertex = baseVertex;
            FirstVertex = firstVertex;
            VertexCount = vertexCount;
        }

        /// <summary>
        /// Only the index range and topology go through Unity's constructor; bounds and the vertex
        /// fields are assigned afterward in the object initializer, so the stored values are the
        /// ones that take effect.
        /// </summary>
        public static implicit operator UnityEngine.Rendering.SubMeshDescriptor(SubMeshDescriptor src)
        {
            var i = src.IndexStart;
            var c = src.IndexCount;
            // Each topology maps to the MeshTopology member of the same name; a value outside the
            // five listed members throws.
            var topology = src.Topology switch {
                Topology.Triangles => MeshTopology.Triangles,
                Topology.Quads     => MeshTopology.Quads,
                Topology.Lines     => MeshTopology.Lines,
                Topology.LineStrip => MeshTopology.LineStrip,
                Topology.Points    => MeshTopology.Points,
                _ => throw new ArgumentOutOfRangeException(),
            };

            // For example a descriptor with IndexStart 6, IndexCount 3 and Triangles yields a
            // Unity sub-mesh starting at index 6 that covers one triangle.
            return new UnityEngine.Rendering.SubMeshDescriptor(i, c, topology)
            {
                bounds = src.Bounds,
                baseVertex = src.BaseVertex,
                firstVertex = src.FirstVertex,
                vertexCount = src.VertexCount
            };
        }
    }

    /// <summary>
    /// Triangles is the first member, so a default SubMeshDescriptor converts with triangle
    /// topology.
    /// </summary>
    public enum Topology
    {
        Triangles,
        Quads,
        Lines,
        LineStrip,
        Points
    }
}

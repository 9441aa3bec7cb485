/*
 * Converts Unity meshes to and from UnMesh, a flat representation packed through a Builder, and
 * turns that representation back into Unity Mesh objects. Packing reads each Mesh.MeshData and
 * records its vertex attribute descriptors, index format and count, and sub-meshes. It stores each
 * vertex stream and the index buffer either raw or MiniZ-compressed. Unpacking is split in two:
 * StartUnMeshToMesh allocates writable mesh data and schedules a Burst job, and
 * CompleteUnMeshToMesh waits on that job and then applies or discards the data, with
 * UnMeshToMeshData carrying the state between the two calls. SerializeMeshInto and DeserializeMesh
 * wrap both directions around a byte list.
 */
using System;
using System.Runtime.CompilerServices;
using BSR;
using Bounce;
using Bounce.Unmanaged;
using Bounce.UnsafeViews;
using NetMiniZ;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public static class UnMeshTools
{
    /// <summary>
    /// Throwing form of TryCalcStride, for callers that treat an unknown attribute type as an
    /// error.
    /// </summary>
    public static int CalcStride(ref UnMesh.Mesh mesh, int stream) => TryCalcStride(ref mesh, stream, out var stride) ? stride : throw new Exception("Invalid stride");

    /// <summary>
    /// Sums the bytes per vertex over the attributes assigned to the given stream, each attribute
    /// adding its element size times its dimension. For example, a Float32 attribute of dimension 3
    /// and a UNorm8 attribute of dimension 4 in stream 0 give 3*4 + 4*1 = 16. Attributes in other
    /// streams are skipped, so a stream with none yields 0 and true.
    /// </summary>
    public static bool TryCalcStride(ref UnMesh.Mesh mesh, int stream, out int stride)
    {
        var strideTemp = 0;

        ref var attributes = ref mesh.VertexAttributes;
        var attrCount = attributes.Length;
        for (var i = 0; i < attrCount; i++)
        {
            var att = attributes[i];
            if (att.Stream == stream)
            {
                var valueDimension = att.Dimension;
                var elementDimension = att.Type switch
                {
                    UnMesh.VertexAttributeType.Float32 => 4,
                    UnMesh.VertexAttributeType.Float16 => 2,
                    UnMesh.VertexAttributeType.UNorm8 => 1,
                    UnMesh.VertexAttributeType.SNorm8 => 1,
                    UnMesh.VertexAttributeType.UNorm16 => 2,
                    UnMesh.VertexAttributeType.SNorm16 => 2,
                    UnMesh.VertexAttributeType.UInt8 => 1,
                    UnMesh.VertexAttributeType.SInt8 => 1,
                    UnMesh.VertexAttributeType.UInt16 => 2,
                    UnMesh.VertexAttributeType.SInt16 => 2,
                    UnMesh.VertexAttributeType.UInt32 => 4,
                    UnMesh.VertexAttributeType.SInt32 => 4,
                    _ => -1
                };
                // One unknown attribute type aborts the whole sum and reports stride 0 with false.
                if (elementDimension < 0)
                {
                    stride = 0;
                    return false;
                }
                strideTemp += elementDimension * valueDimension;
            }
        }

        stride = strideTemp;
        return true;
    }

    /// <summary>
    /// Packs a Unity Mesh into value: name, bounds and compression are written once, then
    /// PackMeshData fills one UnMesh.Mesh per entry of the read-only mesh data array.
    /// </summary>
    public static void PackMesh<V>(this ref Builder<V> builder, ref UnMesh value, Mesh mesh, UnMesh.Compression compression) where V : unmanaged
    {
        // The read-only mesh data is disposed by using when the method returns, after every entry
        // has been packed.
        using var dataArray = Mesh.AcquireReadOnlyMeshData(mesh);

        builder.Pack(ref value.Name, mesh.name);
        value.Bounds = mesh.bounds;
        value.DataCompression = compression;

        var meshCount = dataArray.Length;
        // Reserves meshCount entries referenced from value.Meshes; the elements are then filled in
        // place through ElementRef.
        var meshesArray = builder.Allocate<UnMesh.Mesh>(ref value.Meshes, meshCount);
            
        for (var i = 0; i < meshCount; i++)
        {
            PackMeshData(ref builder, ref meshesArray.ElementRef(i), mesh, dataArray[i], compression);
        }
    }

    /// <summary>
    /// Copies one UnMesh into this builder as it is. Stream and index bytes are copied unchanged,
    /// so compressed data stays compressed, and DataCompression is carried over so the copy can
    /// still be read.
    /// </summary>
    public static void PackMesh<V>(this ref Builder<V> builder, ref UnMesh unMeshDst, ref UnMesh unMeshSrc) where V : unmanaged
    {
        builder.Pack(ref unMeshDst.Name, ref unMeshSrc.Name);
        unMeshDst.DataCompression = unMeshSrc.DataCompression;
        unMeshDst.Bounds = unMeshSrc.Bounds;

        var meshCount = unMeshSrc.Meshes.Length;
        var meshesArray = builder.Allocate<UnMesh.Mesh>(ref unMeshDst.Meshes, meshCount);
        var sourceMeshesArray = unMeshSrc.Meshes.AsTempArray();

        for (var i = 0; i < meshCount; i++)
        {
            PackMeshData(ref builder, ref meshesArray.ElementRef(i), ref sourceMeshesArray.ElementRef(i));
        }
    }

    /// <summary>
    /// Fills one UnMesh.Mesh from a Unity MeshData. Attribute descriptors come first because the
    /// number of vertex streams to pack is derived from them. The vertex and index bytes are then
    /// stored according to the compression mode, and the sub-mesh descriptors come last.
    /// </summary>
    private static void PackMeshData<V>(ref Builder<V> builder, ref UnMesh.Mesh unMeshData, Mesh srcMesh, Mesh.MeshData srcMeshData, UnMesh.Compression compression) where V : unmanaged
    {
        unMeshData.VertexCount = srcMeshData.vertexCount;

        using var attributes = new NativeList<UnMesh.VertexAttributeDescriptor>(4, Allocator.Temp);
        // attCount is the highest stream index used by any attribute, not a count of attributes.
        // It is -1 when the mesh has no attributes, and then zero streams are packed.
        var attCount = GetVertexAttributesDescriptions<V>(srcMeshData, attributes);

        builder.Pack(ref unMeshData.VertexAttributes, attributes.AsArray());

        var srcIndexFormat = srcMesh.indexFormat;
        // Any Unity index format other than 16-bit or 32-bit aborts packing with an exception.
        unMeshData.IndexFormat = srcIndexFormat switch
        {
            IndexFormat.UInt16 => UnMesh.IndexFormat.UInt16,
            IndexFormat.UInt32 => UnMesh.IndexFormat.UInt32,
            _ => throw new ArgumentOutOfRangeException()
        };

        // The count comes from a typed view, so it is in indices, not bytes; for example, 300
        // bytes of UInt16 index data give 150.
        unMeshData.IndexCount = srcIndexFormat == IndexFormat.UInt16 ? srcMeshData.GetIndexData<ushort>().Length : srcMeshData.GetIndexData<uint>().Length;

        switch (compression)
        {
            case UnMesh.Compression.None:
            {
                // Streams 0 through attCount are packed, so attCount + 1 slots are needed;
                // attributes in streams 0 and 1 give attCount 1 and two slots.
                var streamsArray = builder.Allocate<Array<byte>>(ref unMeshData.VertexStreamsData, attCount + 1);
                for (var stream = 0; stream <= attCount; stream++)
                {
                    builder.Pack(ref streamsArray.ElementRef(stream), srcMeshData.GetVertexData<byte>(stream));
                }

                // Index bytes are stored raw in this mode; IndexFormat tells a reader how wide
                // each index is.
                builder.Pack(ref unMeshData.IndexData, srcMeshData.GetIndexData<byte>());

                break;
            }

            case UnMesh.Compression.MiniZ:
            {
                // temp receives one compressed block at a time and is reused across all streams
                // and the index buffer; both buffers are disposed by using when this case ends.
                using var temp = new NativeList<byte>(4096, Allocator.Persistent);
                using var tempBuffer = MiniZ.MakeCompressionTempBuffer(Allocator.TempJob);

                var streamsArray = builder.Allocate<Array<byte>>(ref unMeshData.VertexStreamsData, attCount + 1);
                for (var stream = 0; stream <= attCount; stream++)
                {
                    var data = srcMeshData.GetVertexData<byte>(stream);
                    // Each stream is compressed on its own, so a reader can decompress stream by
                    // stream into the matching vertex buffers.
                    MiniZ.Compress(data, temp, 8, tempBuffer);

                    builder.Pack(ref streamsArray.ElementRef(stream), temp);
                    // temp is cleared and the scratch buffer zeroed, so each stream starts from
                    // empty buffers.
                    temp.Clear();
                    tempBuffer.Fill((byte)0);
                }

                // The index buffer is compressed last, as one block, with the same buffers.
                var src = srcMeshData.GetIndexData<byte>();
                MiniZ.Compress(src, temp, 8, tempBuffer);
                builder.Pack(ref unMeshData.IndexData, temp);
                    
                break;
            }

            // Only None and MiniZ are handled; any other value throws before the sub-meshes are
            // written.
            default:
                throw new ArgumentOutOfRangeException(nameof(compression), compression, null);
        }

        // The sub-mesh count comes from the source Mesh and each descriptor from its MeshData; a
        // topology outside the five mapped ones throws.
        var subMeshCount = srcMesh.subMeshCount;
        var subMeshes = builder.Allocate<UnMesh.SubMeshDescriptor>(ref unMeshData.SubMeshes, subMeshCount);
        for (var i = 0; i < subMeshCount; i++)
        {
            var desc = srcMeshData.GetSubMesh(i);
            subMeshes[i] = new UnMesh.SubMeshDescriptor(desc.bounds, desc.topology switch
            {
                MeshTopology.Triangles => UnMesh.Topology.Triangles,
                MeshTopology.Quads => UnMesh.Topology.Quads,
                MeshTopology.Lines => UnMesh.Topology.Lines,
                MeshTopology.LineStrip => UnMesh.Topology.LineStrip,
                MeshTopology.Points => UnMesh.Topology.Points,
                _ => throw new ArgumentOutOfRangeException()
            }, desc.indexStart, desc.indexCount, desc.baseVertex, desc.firstVertex, desc.vertexCount);
        }
    }

    /// <summary>
    /// Copies one UnMesh.Mesh into the builder: counts, index format, attribute descriptors, each
    /// vertex stream's bytes, the index bytes and the sub-meshes, all without interpreting or
    /// decompressing them.
    /// </summary>
    private static void PackMeshData<V>(ref Builder<V> builder, ref UnMesh.Mesh unMeshDst, ref UnMesh.Mesh unMeshSrc) where V : unmanaged
    {
        Debug.Log(unMeshDst);
        Debug.Log(unMeshSrc);

        unMeshDst.VertexCount = unMeshSrc.VertexCount;
        builder.Allocate(ref unMeshDst.VertexAttributes, unMeshSrc.VertexAttributes.Length).CopyFrom(unMeshSrc.VertexAttributes.AsTempArray());
        
        var sourceStreamsArray = unMeshSrc.VertexStreamsData.AsTempArray();
        var streamsCount = sourceStreamsArray.Length;
        // The destination gets exactly as many streams as the source, so the stream layout set at
        // packing time is kept.
        var streamsArray = builder.Allocate<Array<byte>>(ref unMeshDst.VertexStreamsData, streamsCount);
        for (var stream = 0; stream < streamsCount; stream++)
        {
            builder.Pack(ref streamsArray.ElementRef(stream), sourceStreamsArray.ElementRef(stream).AsTempArray());
        }

        unMeshDst.IndexFormat = unMeshSrc.IndexFormat;
        unMeshDst.IndexCount = unMeshSrc.IndexCount;
        builder.Pack(ref unMeshDst.IndexData, unMeshSrc.IndexData.AsTempArray());
        builder.Pack(ref unMeshDst.SubMeshes, unMeshSrc.SubMeshes.AsTempArray());
    }

    /// <summary>
    /// Blocking conversion that schedules the job and waits on it at once; it returns the Mesh, or
    /// null on failure, as CompleteUnMeshToMesh does.
    /// </summary>
    public static Mesh UnMeshToMesh(
        this UnsafeView<UnMesh> srcMeshView,
        Allocator allocatorForDecompressed = Allocator.Persistent,
        Allocator allocatorForTempBuffer = Allocator.TempJob,
        Allocator allocatorForResult = Allocator.Persistent)
    {
        var job = StartUnMeshToMesh(srcMeshView, allocatorForDecompressed, allocatorForTempBuffer, allocatorForResult);
        return CompleteUnMeshToMesh(job);
    }

    /// <summary>
    /// Schedules conversion of srcMeshView back into a Unity Mesh and returns the state that
    /// CompleteUnMeshToMesh needs. Each returned value must be completed once, because that is
    /// where the writable mesh data and the result reference are disposed. The memory behind
    /// srcMeshView must stay valid until then, since the job reads it.
    /// </summary>
    public static UnMeshToMeshData StartUnMeshToMesh(
        UnsafeView<UnMesh> srcMeshView,
        Allocator allocatorForDecompressed = Allocator.Persistent,
        Allocator allocatorForTempBuffer = Allocator.TempJob,
        Allocator allocatorForResult = Allocator.Persistent,
        JobHandle dependsOn = default)
    {
        ref var srcMesh = ref srcMeshView.Value;

        var meshesCount = srcMesh.Meshes.Length;
            
        // One writable MeshData is allocated per packed mesh; the job asserts that the two counts
        // match.
        var outputMeshes = Mesh.AllocateWritableMeshData(meshesCount);

        // The Mesh object is created here on the calling thread with its name and bounds; the job
        // only fills the MeshData array, which is applied to this Mesh later.
        var workingData = new UnMeshToMeshData
        {
            SrcMeshView = srcMeshView,
            DstMeshData = outputMeshes,
            Mesh = new Mesh
            {
                name = srcMesh.Name.GetString(),
                bounds = srcMesh.Bounds,
            },
        };
        // Cleared memory starts the result at 0, which is InvalidIndexParams, until the job writes
        // its outcome.
        workingData.JobResult = new NativeReference<PopulateMeshDataArrayResult>(allocatorForResult, NativeArrayOptions.ClearMemory);

        // Any mode other than MiniZ takes the PopulateMeshJob path, whose Create asserts that the
        // mode is None.
        if (srcMesh.DataCompression == UnMesh.Compression.MiniZ)
        {
            // The job chain owns the decompression buffers: their Dispose calls are scheduled
            // after the job, so the caller never frees them.
            var uncompressed = new NativeList<byte>(8192, allocatorForDecompressed);
            var tempBuffer = MiniZ.MakeDecompressTempBuffer(allocatorForTempBuffer);

            var job1 = Jobs.DecompressAndPopulateMeshJob.Create(outputMeshes, srcMeshView, uncompressed, tempBuffer, workingData.JobResult);
            var jobHandle1 = job1.Schedule(dependsOn);

            jobHandle1 = uncompressed.Dispose(jobHandle1);
            jobHandle1 = tempBuffer.Dispose(jobHandle1);

            // The stored handle includes the dispose steps, so completing it also releases the
            // decompression buffers.
            workingData.JobHandle = jobHandle1;
        }
        else
        {
            var job1 = Jobs.PopulateMeshJob.Create(outputMeshes, srcMeshView, workingData.JobResult);
            var jobHandle1 = job1.Schedule(dependsOn);

            workingData.JobHandle = jobHandle1;
        }

        return workingData;
    }

    /// <summary>
    /// Waits for the job. On Success it applies the MeshData to the Mesh, which also disposes the
    /// MeshData, and returns the Mesh. On any other result it disposes the MeshData unapplied and
    /// returns null. The result reference is disposed in both cases.
    /// </summary>
    public static Mesh CompleteUnMeshToMesh(UnMeshToMeshData workingData)
    {
        workingData.JobHandle.Complete();
        
        if (workingData.JobResult.Value == PopulateMeshDataArrayResult.Success)
        {
            Mesh.ApplyAndDisposeWritableMeshData(workingData.DstMeshData, workingData.Mesh);
            workingData.JobResult.Dispose();
            
            return workingData.Mesh;
        }
        workingData.DstMeshData.Dispose();
        workingData.JobResult.Dispose();
        
        return null;
    }
    
    /// <summary>
    /// Carries everything from StartUnMeshToMesh to CompleteUnMeshToMesh: the source view, the
    /// writable mesh data, the target Mesh, the job handle and the job's result.
    /// </summary>
    public struct UnMeshToMeshData
    {
        public UnsafeView<UnMesh> SrcMeshView;
        public Mesh.MeshDataArray DstMeshData;
        public Mesh Mesh;
        
        public JobHandle JobHandle;
            
        public NativeReference<PopulateMeshDataArrayResult> JobResult;
    }
    
    private static class Jobs
    {
        /// <summary>
        /// Fills each MeshData from the matching packed mesh and stops at the first problem,
        /// returning its code. Meshes after a failing one are left unfilled, and
        /// CompleteUnMeshToMesh then discards the whole array. uncompressed and temp are used only
        /// for MiniZ data.
        /// </summary>
        private static PopulateMeshDataArrayResult PopulateMeshDataArrayWithUnMesh(
            Mesh.MeshDataArray meshDataArray,
            ref UnMesh srcMesh,
            NativeList<byte> uncompressed,
            NativeArray<byte> temp)
        {
            BDebug.AssertHard(meshDataArray.Length == srcMesh.Meshes.Length);
            var meshesCount = meshDataArray.Length;
            
            for (var meshIndex = 0; meshIndex < meshesCount; meshIndex++)
            {
                ref var srcMeshData = ref srcMesh.Meshes[meshIndex];

                var m = meshDataArray[meshIndex];

                // Negative counts are rejected before any buffer is sized from them.
                if (srcMeshData.IndexCount < 0 || srcMeshData.VertexCount < 0)
                {
                    return PopulateMeshDataArrayResult.InvalidMeshParams;
                }

                ref var attributes = ref srcMeshData.VertexAttributes;
                var attCount = attributes.Length;

                // Descriptors are converted one by one into Unity's type in a temporary array for
                // SetVertexBufferParams.
                var values = new NativeArray<VertexAttributeDescriptor>(attCount, Allocator.Temp);
                for (var i = 0; i < attCount; i++)
                {
                    values.ElementRef(i) = attributes[i];
                }

                // Setting the buffer params sizes the vertex buffers, so the GetVertexData calls
                // below return arrays of the expected length; the same holds for
                // SetIndexBufferParams and GetIndexData.
                m.SetVertexBufferParams(srcMeshData.VertexCount, values);

                values.Dispose();

                IndexFormat indexFormat;
                switch (srcMeshData.IndexFormat)
                {
                    case UnMesh.IndexFormat.UInt16:
                        indexFormat = IndexFormat.UInt16;
                        break;
                    case UnMesh.IndexFormat.UInt32:
                        indexFormat = IndexFormat.UInt32;
                        break;
                    default:
                        // A stored index format outside the two known values aborts with
                        // InvalidIndexParams.
                        return PopulateMeshDataArrayResult.InvalidIndexParams;
                }
                m.SetIndexBufferParams(srcMeshData.IndexCount, indexFormat);

                switch (srcMesh.DataCompression)
                {
                    case UnMesh.Compression.None:
                    {
                        ref var streamsArray = ref srcMeshData.VertexStreamsData;

                        var streamsCount = streamsArray.Length;

                        for (var stream = 0; stream < streamsCount; stream++)
                        {
                            ref var streamArray = ref streamsArray.ElementRef(stream);
                            m.GetVertexData<byte>(stream).CopyFrom(streamArray.TakeView());
                            m.GetIndexData<byte>().CopyFrom(srcMeshData.IndexData.TakeView());
                        }
                        break;
                    }

                    case UnMesh.Compression.MiniZ:
                    {
                        ref var streamsArray = ref srcMeshData.VertexStreamsData;

                        var streamsCount = streamsArray.Length;

                        for (var stream = 0; stream < streamsCount; stream++)
                        {
                            var src = streamsArray.ElementRef(stream).AsTempArray();
                            
                            if (uncompressed.Capacity < src.Length)
                                uncompressed.Capacity = src.Length;
                            
                            // Each stream is decompressed on its own into uncompressed, matching
                            // how packing compressed them.
                            MiniZ.Decompress(src,  uncompressed, temp);
                            
                            var dst = m.GetVertexData<byte>(stream);
                            // The decompressed size must equal the vertex buffer size set above,
                            // which is the vertex count times the stream stride. For example, 100
                            // vertices at 16 bytes need exactly 1600 bytes; any other size rejects
                            // the mesh.
                            if (dst.Length != uncompressed.Length)
                            {
                                return PopulateMeshDataArrayResult.InvalidVertexLengths;
                            }
                            
                            dst.CopyFrom(uncompressed);
                            // Both buffers are reset so the next stream, or the index data after
                            // the last stream, decompresses into empty buffers.
                            uncompressed.Clear();
                            temp.Fill((byte)0);
                        }
                        
                        var srcIndexData = srcMeshData.IndexData.AsTempArray();
                        
                        // Index bytes are decompressed after the vertex streams, using the same
                        // buffers.
                        MiniZ.Decompress(srcIndexData, uncompressed, temp);
                        
                        m.GetIndexData<byte>().CopyFrom(uncompressed);
                        
                        break;
                    }

                    default:
                        return PopulateMeshDataArrayResult.InvalidCompressionKind;
                }

                // Sub-meshes are applied after the index buffer is sized and filled, since their
                // descriptors refer to ranges within it.
                ref var subMeshes = ref srcMeshData.SubMeshes;
                var subMeshCount = subMeshes.Length;
                m.subMeshCount = subMeshCount;
                for (var i = 0; i < subMeshCount; i++)
                {
                    m.SetSubMesh(i, subMeshes[i]);
                }
            }
            // Success is reported only when every mesh has passed every check above.
            return PopulateMeshDataArrayResult.Success;
        }

        /// <summary>
        /// Job for MiniZ data; it receives the decompression buffers, which StartUnMeshToMesh
        /// schedules for disposal after it.
        /// </summary>
        [BurstCompile]
        public struct DecompressAndPopulateMeshJob : IJob
        {
            private Mesh.MeshDataArray _meshDataArray;
            private UnsafeView<UnMesh> _srcMesh;
            private NativeList<byte> _uncompressed;
            private NativeArray<byte> _decompressTemp;

            /// <summary>
            /// Shared with the caller through UnMeshToMeshData; Execute writes the outcome here.
            /// </summary>
            private NativeReference<PopulateMeshDataArrayResult> _res;

            public static DecompressAndPopulateMeshJob Create(
                Mesh.MeshDataArray meshDataArray,
                UnsafeView<UnMesh> srcMesh,
                NativeList<byte> uncompressed,
                NativeArray<byte> decompressTemp,
                NativeReference<PopulateMeshDataArrayResult> res)
            {
                // This assertion ties the job to MiniZ meshes; uncompressed meshes must use
                // PopulateMeshJob.
                BDebug.AssertHard(srcMesh.Value.DataCompression == UnMesh.Compression.MiniZ);

                return new DecompressAndPopulateMeshJob
                {
                    _meshDataArray = meshDataArray,
                    _srcMesh = srcMesh,
                    _uncompressed = uncompressed,
                    _decompressTemp = decompressTemp,
                    _res = res,
                };
            }

            public void Execute() 
            {
                _res.Value = PopulateMeshDataArrayWithUnMesh(_meshDataArray, ref _srcMesh.Value, _uncompressed, _decompressTemp);
            }
        }
        
        /// <summary>
        /// Job for uncompressed data; it needs no scratch buffers.
        /// </summary>
        [BurstCompile]
        public struct PopulateMeshJob : IJob
        {
            private Mesh.MeshDataArray _meshDataArray;
            private UnsafeView<UnMesh> _srcMesh;

            private NativeReference<PopulateMeshDataArrayResult> _res;

            public static PopulateMeshJob Create(
                Mesh.MeshDataArray meshDataArray,
                UnsafeView<UnMesh> srcMesh,
                NativeReference<PopulateMeshDataArrayResult> res)
            {
                BDebug.AssertHard(srcMesh.Value.DataCompression == UnMesh.Compression.None);

                return new PopulateMeshJob
                {
                    _meshDataArray = meshDataArray,
                    _srcMesh = srcMesh,
                    _res = res
                };
            }

            public void Execute() 
            {
                // Default buffers are passed because the None path never touches them.
                _res.Value = PopulateMeshDataArrayWithUnMesh(_meshDataArray, ref _srcMesh.Value, default, default);
            }
        }
    }

    /// <summary>
    /// Member order matters: InvalidIndexParams is 0, the value a cleared result holds before the
    /// job writes.
    /// </summary>
    public enum PopulateMeshDataArrayResult
    {
        InvalidIndexParams,
        InvalidCompressionKind,
        Success,
        InvalidMeshParams,
        InvalidVertexLengths,
    }

    /// <summary>
    /// Packs mesh into a new builder with an UnMesh root and writes the finished bytes into dst.
    /// startByte and rootValueByte locate the data in dst, and rootValueByte is what
    /// DeserializeMesh takes.
    /// </summary>
    public static void SerializeMeshInto(Mesh mesh, UnMesh.Compression compression, NativeList<byte> dst, out int startByte, out uint rootValueByte)
    {
        ref var root = ref Builder<UnMesh>.Create(Allocator.Persistent, out var builder);

        PackMesh(ref builder, ref root, mesh, compression);
        builder.CompleteRaw(dst, out startByte, out rootValueByte);
    }

    /// <summary>
    /// Rebuilds a Mesh from bytes written by SerializeMeshInto, given its rootValueByte. Conversion
    /// completes before the method returns, so src only has to live for the call; the result is
    /// null if the data fails the job's checks.
    /// </summary>
    public static Mesh DeserializeMesh(NativeList<byte> src, uint rootValueByte)
    {
        var root = new Root<UnMesh>(src, rootValueByte);
        return UnMeshToMesh(root.TakeView());
    }

    /// <summary>
    /// Adds one descriptor for each vertex attribute the mesh has, in VertexAttribute enum order,
    /// and returns the highest stream index among them, or -1 if there are none. For example,
    /// position and normal in stream 0 plus a UV set in stream 1 return 1, so the packer stores two
    /// streams.
    /// </summary>
    internal static int GetVertexAttributesDescriptions<V>(Mesh.MeshData srcMeshData, NativeList<UnMesh.VertexAttributeDescriptor> dstDescriptors) where V : unmanaged
    {
        var maxStream = -1;

        // Every attribute kind is probed, so attributes are found in whatever stream they sit.
        var attrs = (VertexAttribute[])Enum.GetValues(typeof(VertexAttribute));
        var attrCount = attrs.Length;
            
        for (var i = 0; i < attrCount; i++)
        {
            var attr = attrs[i];
                
            if (!srcMeshData.HasVertexAttribute(attr))
                continue;

            var stream = srcMeshData.GetVertexAttributeStream(attr);

            var desc = new UnMesh.VertexAttributeDescriptor(
                attr,
                srcMeshData.GetVertexAttributeFormat(attr),
                srcMeshData.GetVertexAttributeDimension(attr),
                stream);

                
            dstDescriptors.Add(desc);

            maxStream = math.max(maxStream, stream);
        }

        return maxStream;
    }
}

/*
 * Suballocates ranges of one structured ComputeBuffer of TsLight.GpuData for light sets, handing
 * out sections of 8, 16 or a multiple of 64 elements and reusing returned ones from three per-size
 * lists. Callers get a Section from RequestChunk, write into it with UploadData and hand it back
 * with RecycleSection, while UploadLightSets runs every set's upload in turn. Growing replaces the
 * buffer with a larger one, rebinds it globally and raises MustReUploadAll, because the new buffer
 * holds none of the old data. Clear bumps a version so that sections issued earlier are dropped
 * when recycled.
 */
using System;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

public class GpuLightBuffer
{
    const int SMALL_SIZE_MAX = 8;
    const int MEDIUM_SIZE_MAX = 16;
    const int LARGE_SIZE_MULTIPLE = 64; // round up to a multiple of this number
    /// <summary>
    /// Extra elements added beyond the needed size whenever the buffer is created or grown, so
    /// growth does not happen on every new section.
    /// </summary>
    const int RESIZE_HEAD_ROOM = 1024;
    const string GPU_LIGHT_DATA_BUFFER_NAME = "TS_TsLight_LightDataBuffer";
    ComputeBuffer _buffer;
    int _allocated;
    NativeList<Section> _recycledSmall;
    NativeList<Section> _recycledMedium;
    NativeList<Section> _recycledLarge;

    public static int ShaderPropertyId { get; private set;}
    public bool MustReUploadAll { get; private set; }
    /// <summary>
    /// Stamped into every issued Section; since a default Section carries version 0, RecycleSection
    /// never accepts one.
    /// </summary>
    int _version = 1; // don't start with 0.

    static unsafe readonly int _elemSize = sizeof(TsLight.GpuData);

    public GpuLightBuffer()
    {
        _buffer = MakeBuf(RESIZE_HEAD_ROOM);
        _recycledSmall = new NativeList<Section>(10, Allocator.Persistent);
        _recycledMedium = new NativeList<Section>(10, Allocator.Persistent);
        _recycledLarge = new NativeList<Section>(10, Allocator.Persistent);
        ShaderPropertyId = Shader.PropertyToID(GPU_LIGHT_DATA_BUFFER_NAME);
    }

    public void Dispose()
    {
        _buffer.Dispose();
        _recycledSmall.Dispose();
        _recycledMedium.Dispose();
        _recycledLarge.Dispose();
    }

    /// <summary>
    /// Empties all recycled lists and bumps the version, so sections issued before this call are
    /// ignored when they come back through RecycleSection.
    /// </summary>
    public void Clear()
    {
        _recycledSmall.Clear();
        _recycledMedium.Clear();
        _recycledLarge.Clear();
        _version++;
    }

    public void UploadLightSets(Bounce.ManagedCollections.BList<PlaceableLightManager.LightSet> lightSets)
    {
        var sets = lightSets.GetBufferUnsafe(out int setsCount);
        var bufferBeforeUpload = _buffer;
        for (int i = 0; i < setsCount; ++i)
        {
            sets[i].UploadGpuLightData(this);
        }
        // The flag is lowered only if no upload in the loop grew the buffer; if it grew mid-loop,
        // sets uploaded before the growth wrote into the disposed buffer, so the flag stays
        // raised.
        if (ReferenceEquals(bufferBeforeUpload, _buffer)) MustReUploadAll = false;
    }

    static ComputeBuffer MakeBuf(int size) => new ComputeBuffer(size, _elemSize, ComputeBufferType.Structured);

    /// <summary>
    /// Rounds up to the next multiple of 64, e.g. 70 becomes 128 and 64 stays 64.
    /// </summary>
    static int GetLargeSectionSize(int size) => (int)math.ceil(size / (float)LARGE_SIZE_MULTIPLE) * LARGE_SIZE_MULTIPLE;

    public Section RequestChunk(int size)
    {
        bool requestSmall = size <= SMALL_SIZE_MAX;
        bool requestMedium = size <= MEDIUM_SIZE_MAX;

        // check recycle buf:
        if (requestSmall && _recycledSmall.Length != 0)
        {
            return new Section(_recycledSmall.Pop(), _version);
        }
        else if (requestMedium && _recycledMedium.Length != 0)
        {
            // A medium section serves a small request by splitting it: elements 0–7 go to the
            // small list and elements 8–15 are returned.
            var section = _recycledMedium.Pop();
            if (!requestSmall)
            {
                return new Section(section, _version);
            }
            else
            {
                _recycledSmall.Add(new Section(section.Index, SMALL_SIZE_MAX, _version));
                return new Section(section.Index + SMALL_SIZE_MAX, SMALL_SIZE_MAX, _version);
            }
        }

        // Requests of up to 16 that found no small or medium section also reach this first-fit
        // scan, so they may take a recycled large section of at least 64.
        var largeSectionSize = GetLargeSectionSize(size);
        var count = _recycledLarge.Length;
        for (int i = 0; i < count; ++i)
        {
            var section = _recycledLarge[i];
            if (section.Count >= largeSectionSize)
            {
                _recycledLarge.RemoveAtSwapBack(i);
                // A leftover under 16 is not split off and the whole section is handed out, e.g. a
                // request of 70 (128) from 140 gets all 140; from 200 it gets 128 and the
                // remaining 72 is recycled as large.
                if (section.Count - largeSectionSize < MEDIUM_SIZE_MAX)
                {
                    return new Section(section, _version);
                }
                RecycleSection(new Section(section.Index + largeSectionSize, section.Count - largeSectionSize, _version));
                return new Section(section.Index, largeSectionSize, _version);
            }
        }

        if (requestSmall)
        {
            return AddNewSection(SMALL_SIZE_MAX);
        }
        else if (requestMedium)
        {
            return AddNewSection(MEDIUM_SIZE_MAX);
        }
        return AddNewSection(largeSectionSize);
    }
    Section AddNewSection(int size)
    {
        // Appends after the used range; growth happens when the end reaches count (>=), e.g. count
        // 1024, used 1020, size 8 gives 1028 and a new buffer of 2052.
        int idx = _allocated;
        int newAddedBufferSpace = idx + size;
        if (newAddedBufferSpace >= _buffer.count)
        {
            int roomNeeded = newAddedBufferSpace + RESIZE_HEAD_ROOM;
            _buffer.Dispose();
            _buffer = MakeBuf(roomNeeded);
            SetGlobally();
            MustReUploadAll = true;
        }
        _allocated = newAddedBufferSpace;
        return new Section(idx, size, _version);
    }
    public void RecycleSection(Section section)
    {
        // Sections issued before the last Clear, and default ones, are dropped.
        if (section.Version != _version) return;

        switch (section.Count)
        {
            case 0:
                break;
            case SMALL_SIZE_MAX:
                _recycledSmall.Add(section);
                break;
            case MEDIUM_SIZE_MAX:
                _recycledMedium.Add(section);
                break;
            default:
                // Sizes 1–7 and 9–15 are never issued, so they throw.
                if (section.Count > MEDIUM_SIZE_MAX) _recycledLarge.Add(section);
                else throw new Exception($"Invalid size {section.Count}");
                break;
        }
    }

    public void UploadData(NativeArray<TsLight.GpuData> data, Section section)
    {
        if (section.Count == 0) return;
        try
        {
            // Writes all of data starting at section.Index; section.Count is only checked for
            // zero.
            _buffer.SetData(data, 0, section.Index, data.Length);
        }
        catch
        {
            // Logs the sizes involved, then rethrows the original exception.
            Debug.LogWarning($"FAIL: data.Length={data.Length} buffer.count={_buffer.count}");
            throw;
        }
    }

    public void AttachToComputeShader(ComputeShader shader, int kernelId)
    {
        shader.SetBuffer(kernelId, ShaderPropertyId, _buffer);
    }

    public void SetGlobally()
    {
        Shader.SetGlobalBuffer(ShaderPropertyId, _buffer);
    }

    /// <summary>
    /// An element range in the buffer plus the version it was issued under; the second constructor
    /// copies a range and restamps it with the current version.
    /// </summary>
    public readonly struct Section
    {
        public readonly int Index;
        public readonly int Count;
        internal readonly int Version;

        public Section(int index, int count, int version)
        {
            Index = index;
            Count = count;
            Version = version;
        }

        internal Section(Section src, int version)
        {
            Index = src.Index;
            Count = src.Count;
            Version = version;
        }
    }
}

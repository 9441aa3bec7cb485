/*
 * Converts Unity Texture2D objects to and from UnTex2d records packed by a BSR builder. Each
 * record stores size, graphics format, mip count, compression mode and the raw texture bytes,
 * optionally MiniZ-compressed. Packing runs synchronously on the calling thread. Unpacking is
 * split in two: StartUnTexToTexture creates or checks the texture and schedules a job that fills
 * its raw data. CompleteUnTexToTexture then waits for that job and uploads the texture with Apply.
 * SerializeTexture2dInto and DeserializeTexture wrap these around a byte list and a root offset.
 */
using System;
using JetBrains.Annotations;
using NetMiniZ;
using Bounce;
using Bounce.Textures;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Bounce.UnsafeViews;

public static class UnTexTools {
  public enum SerializeResult {
    Success,
    CouldNotAccessData,
    CouldNotFindCompatibleFormat,
  }
    
  // Could burstify (especially with MiniZ), but few enough texture creations that a job queue on another thread does just fine
  public static SerializeResult PackTexture<V>(this ref BSR.Builder<V> builder, ref UnTex2d dstTex, Texture2D srcTex, UnTex2d.Compression compression) where V : unmanaged {
    // A null source yields a default record and still counts as success.
    if (srcTex == null) {
      dstTex = default;
      return SerializeResult.Success;
    }

    // A format UnTex2d cannot map returns CouldNotFindCompatibleFormat without touching dstTex.
    if(UnTex2d.TryGetFormat(srcTex.graphicsFormat, out var format)) {
      NativeArray<byte> readOnlyData;
      try {
        // Any exception while reading the raw bytes is reported as CouldNotAccessData instead of
        // being thrown.
        readOnlyData = srcTex.GetRawTextureData<byte>();
      } catch {
        return SerializeResult.CouldNotAccessData;
      }

      dstTex.Size = new int2(srcTex.width, srcTex.height);
      dstTex.Format = format;
      dstTex.DataCompression = compression;
      // The raw bytes cover every mip level, so the count is stored to recreate the same layout.
      dstTex.MipmapLevelCount = srcTex.mipmapCount;

      switch (compression) {
        case UnTex2d.Compression.None:
          builder.Pack(ref dstTex.Data, readOnlyData);
          break;
        
        case UnTex2d.Compression.MiniZ:
          // The output buffer starts at half the input size and compression uses level 8; both
          // buffers are disposed as soon as Pack returns.
          using (var compressed = new NativeList<byte>(readOnlyData.Length / 2, Allocator.Persistent)) {
            using (var temp = MiniZ.MakeCompressionTempBuffer(Allocator.TempJob)) {
              MiniZ.Compress(readOnlyData, compressed, 8, temp);
              builder.Pack(ref dstTex.Data, compressed);
            }
          }
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(compression), compression, null);
      }

      return SerializeResult.Success;
    }

    return SerializeResult.CouldNotFindCompatibleFormat;
  }

  /// <summary>
  /// does not do copy, shares data array. Not intended to be modified, use for reading
  /// </summary>
  public static void PackTexture<V>(this ref BSR.Builder<V> builder, ref UnTex2d dstTex, ref UnTex2d srcTex) where V : unmanaged {
    dstTex.Size = srcTex.Size;
    dstTex.MipmapLevelCount = srcTex.MipmapLevelCount;
    dstTex.Format = srcTex.Format;
    dstTex.DataCompression = srcTex.DataCompression;
    // Without valid source data, dstTex gets the metadata only and its Data is left as it was.
    if (srcTex.Data.IsValid) {
      builder.Pack(ref dstTex.Data, srcTex.Data.AsTempArray());
    }
  }

  public static Texture2D UnTexToTexture(this UnsafeView<UnTex2d> src, bool makeNoLongerReadable = false, JobHandle dependsOn = default) {
    // Completes the job straight away, so this call blocks until the texture is filled and
    // uploaded.
    var workingData = StartUnTexToTexture(src, dependsOn);
    return CompleteUnTexToTexture(workingData, makeNoLongerReadable);
  }
  
  public struct UnTexToTexData {
    public Texture2D Texture;
    public JobHandle JobHandle;
  }

  public static UnTexToTexData StartUnTexToTexture(UnsafeView<UnTex2d> srcView, JobHandle dependsOn = default) {
    return StartUnTexToTexture(srcView, null, dependsOn);
  }
  
  public static UnTexToTexData StartUnTexToTexture(UnsafeView<UnTex2d> srcView, Texture2D texture, JobHandle dependsOn = default) {
    ref var tex = ref srcView.Value;
    // An unmapped format returns a default result, a null texture and default handle, which
    // CompleteUnTexToTexture turns into a null return.
    if (UnTex2d.TryGetFormat(tex.Format, out var format)) {

      if (texture == null) {
        // Created with the stored mip count so its raw layout matches the packed bytes.
        texture = new Texture2D(tex.Size.x, tex.Size.y, format, tex.MipmapLevelCount,
          TextureCreationFlags.None);
      }
      else if (
        !(texture
            .GetDimensions().Equals(tex.Size)
          && texture.graphicsFormat == format
          && texture.mipmapCount == tex.MipmapLevelCount
        )
      ) {
        // A supplied texture must match size, format and mip count exactly, because its raw buffer
        // is overwritten in place.
        throw new Exception("StartUnTexToTexture: Explicitly passed texture does not have correct setup: provided -vs- required" +
          $"Size: {texture.GetDimensions()} -vs- {tex.Size} " +
          $"Size: {texture.graphicsFormat} -vs- {format} " +
          $"Size: {texture.mipmapCount} -vs- {tex.MipmapLevelCount}");
      }
        
      // A view of the texture's CPU-side pixel memory; writes reach the GPU only when Apply runs.
      var pixData = texture.GetRawTextureData<byte>();
      switch (tex.DataCompression) {
        case UnTex2d.Compression.None: {
          pixData.CopyFrom(tex.Data.TakeView());
          // The returned handle must be completed before the texture is applied.
          var job = PopulateJob.Create(pixData, srcView);
          return new UnTexToTexData() {
            Texture = texture,
            JobHandle = job.Schedule(dependsOn)
          };
        }
        case UnTex2d.Compression.MiniZ: {
          // The decompression target starts at the compressed size and is filled by MiniZ inside
          // the job.
          var compressed = new NativeList<byte>(tex.Data.Length, Allocator.Persistent);
          var decompress = MiniZ.MakeDecompressTempBuffer(Allocator.TempJob);
          var decompressJob = DecompressAndPopulateJob.Create(pixData,
            srcView,
            compressed,
            decompress);

          var jobHandle = decompressJob.Schedule(dependsOn);
          // Disposals are chained after the job, so both buffers live until it finishes and are
          // freed without the caller tracking them.
          jobHandle = decompress.Dispose(jobHandle);
          jobHandle = compressed.Dispose(jobHandle);
          
          return new UnTexToTexData() {
            Texture = texture,
            JobHandle = jobHandle
          };
        }
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    return default;
  }
  
  public static Texture2D CompleteUnTexToTexture(UnTexToTexData workingData, bool makeNoLongerReadable) {
    // Must run before Apply, since the job writes into the texture's raw data.
    workingData.JobHandle.Complete();
    var tex = workingData.Texture;
    if (tex != null) {
      // Mipmaps are not regenerated because the packed data already holds them;
      // makeNoLongerReadable drops the CPU copy after upload.
      workingData.Texture.Apply(false, makeNoLongerReadable);
    }
    return tex;
  }

  public static SerializeResult SerializeTexture2dInto(Texture2D srcTex, NativeList<byte> dst, UnTex2d.Compression compression, out int startByte, out uint rootValueByte) {
    // The builder's root is an UnTex2d, which PackTexture fills in place.
    ref var root = ref BSR.Builder<UnTex2d>.Create(Allocator.Persistent, out var builder);
    var result = PackTexture(ref builder, ref root, srcTex, compression);
    if (result == SerializeResult.Success) {
      builder.CompleteRaw(dst, out startByte, out rootValueByte);
    } else {
      // On failure nothing is written to dst and both outputs are zero.
      startByte = 0;
      rootValueByte = 0;
    }

    return result;
  }

  public static Texture2D DeserializeTexture(NativeList<byte> src, uint rootValueByte) {
    // rootValueByte locates the UnTex2d root inside src; the texture is built synchronously and
    // left non-readable.
    var view = new BSR.Root<UnTex2d>(src.AsArray(), rootValueByte);
    return UnTexToTexture(view.TakeView(), true, default);
  }

  [BurstCompile]
  public struct DecompressAndPopulateJob : IJob {
    private NativeArray<byte> _texData;
    private UnsafeView<UnTex2d> _srcData;
    private NativeList<byte> _decompressed;
    private NativeArray<byte> _decompressTemp;

    [PublicAPI]
    public static DecompressAndPopulateJob Create(NativeArray<byte> texData, UnsafeView<UnTex2d> srcMesh,
      NativeList<byte> uncompressed, NativeArray<byte> decompressTemp) {
      // Fails hard if the record is not MiniZ-compressed.
      BDebug.AssertHard(srcMesh.Value.DataCompression == UnTex2d.Compression.MiniZ);
      return new DecompressAndPopulateJob() {
        _texData = texData,
        _srcData = srcMesh,
        _decompressed = uncompressed,
        _decompressTemp = decompressTemp,
      };
    }
    
    public void Execute() {
      var compressed = _srcData.Value.Data.AsTempArray();
      // Decompresses into the list, then copies it into the texture buffer; CopyFrom needs the
      // decompressed length to equal the texture's raw data length.
      MiniZ.Decompress(compressed, _decompressed, _decompressTemp);
      _texData.CopyFrom(_decompressed);
    }
  }

  [BurstCompile]
  public struct PopulateJob : IJob {
    private NativeArray<byte> _texData;
    private UnsafeView<UnTex2d> _srcData;

    [PublicAPI]
    public static PopulateJob Create(NativeArray<byte> texData, UnsafeView<UnTex2d> srcMesh) {
      // Fails hard unless the record is uncompressed.
      BDebug.AssertHard(srcMesh.Value.DataCompression == UnTex2d.Compression.None);
      return new PopulateJob() {
        _texData = texData,
        _srcData = srcMesh,
      };
    }

    public void Execute() {
      var rawData = _srcData.Value.Data.AsTempArray();
      // Copies the packed bytes straight into the texture buffer; the two lengths must match.
      _texData.CopyFrom(rawData);
    }
  }
}

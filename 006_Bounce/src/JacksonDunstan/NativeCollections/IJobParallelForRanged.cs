using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Jobs.LowLevel.Unsafe;

namespace JacksonDunstan.NativeCollections {
  /// <summary>
  /// Jobs where each worker thread gets a range of indices to process instead
  /// of 1 index.
  /// </summary>
  [JobProducerType(typeof(IJobParallelForRangedExtensions.ParallelForJobStruct<>))]
  public interface IJobParallelForRanged {
    /// <summary>
    /// The "main loop" of a job. Unity creates a set of threads (the number of
    /// hyper threads - 1) that will each execute |Execute| over a range of
    /// indices.
    ///
    /// The type and number of indices is determined from the
    /// |IJobParallelForRangedEx.Schedule()| call. For example, if the item
    /// count is 5, batch count is 2 and cores count is 4 then 4 threads will
    /// execute with |startIndex|/|endIndex| args of (0, 2), (2, 4), (4, 5), 
    /// and (5, 5) (respectively). The end index is exclusive.
    /// </summary>
    /// <param name="startIndex">The starting index</param>
    /// <param name="endIndex">The ending index (exclusive)</param>
    void Execute(
      int startIndex,
      int endIndex);
  }
}

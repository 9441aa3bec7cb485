namespace JacksonDunstan.NativeCollections
{
  /// <summary>
  /// Scheduling support for IJobParallelForRanged. Nothing in the build schedules such a job
  /// yet; the job producer type is named by the interface's JobProducerType attribute.
  /// </summary>
  public static class IJobParallelForRangedExtensions
  {
    internal struct ParallelForJobStruct<TJob>
      where TJob : struct, IJobParallelForRanged
    {
    }
  }
}

// Stand-in for ICollector<T> (com.unity.physics): receives query hits; the queries offer only hits within MaxFraction and stop early when asked.
namespace Unity.Physics
{
    public interface ICollector<T> where T : struct, IQueryResult
    {
        bool EarlyOutOnFirstHit { get; }
        float MaxFraction { get; }
        int NumHits { get; }
        bool AddHit(T hit);
    }
}

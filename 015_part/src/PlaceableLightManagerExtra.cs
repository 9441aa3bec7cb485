/*
 * Tracks, for each batch of static lights, whether the camera is in its influence bounds, and
 * reports whether any batch needs a fence update. Each call updates the batch array in place:
 * batches the camera enters become Recent, and Recent ones drop back to Normal only once a 4-unit
 * cube around the camera no longer touches their bounds. StaticLightsUpdated is cleared for every
 * batch on each call. Advance shrinks a light layout from its front.
 */
using Unity.Burst;
using Unity.Mathematics;
using UnityEngine;

public static class LightLayoutExtensions
{
    public static void Advance(this ref PlaceableLightManager.LightSet.LightLayout lightLayout, int n)
    {
        // Drops the first n lights: with 10 lights from index 5 and n = 3, 7 remain from index 8.
        lightLayout = new PlaceableLightManager.LightSet.LightLayout(lightLayout.LightKind, lightLayout.Count - n, lightLayout.StartIndex + n);
    }
}

[BurstCompile]
internal static class PlaceableLightManagerExtra
{
    static readonly UnityEngine.Vector3 _staticLightExclusionZoneSize = new UnityEngine.Vector3(_staticLightExclusionZoneSideLen, _staticLightExclusionZoneSideLen, _staticLightExclusionZoneSideLen);
    const float _staticLightExclusionZoneSideLen = 4f;

    [BurstCompile]
    public static unsafe bool UpdateStaticLightBatchInfoImpl(in RigidTransform camRt, StaticBatchInfo* batchInfoArrPtr, int batchInfoArrLen)
    {
        Bounds checkbd = new Bounds((UnityEngine.Vector3)camRt.pos, _staticLightExclusionZoneSize);
        bool updateFence = false;
        for (int i = 0; i < batchInfoArrLen; ++i)
        {
            var bi = batchInfoArrPtr + i;

            if (bi->InfluenceBounds.Contains(camRt.pos))
            {
                if (bi->BatchId == StaticBatchInfo.StaticBatchId.Normal )
                {
                    updateFence = true;
                }
                bi->BatchId = StaticBatchInfo.StaticBatchId.Recent;
            }
            else if (!bi->StaticLightsUpdated)
            {
                // The cube reaches 2 units each way from the camera, so a batch stays Recent while
                // the camera is just outside its bounds, which stops it flipping on small moves.
                if(bi->BatchId == StaticBatchInfo.StaticBatchId.Recent && !bi->InfluenceBounds.Intersects(checkbd))
                {
                    bi->BatchId = StaticBatchInfo.StaticBatchId.Normal;
                    updateFence = true;
                }
            }
            else
            {
                // Batches whose lights changed while Normal also need a fence update.
                updateFence = updateFence || (bi->BatchId == StaticBatchInfo.StaticBatchId.Normal);
            }
            // Cleared for each batch, so only updates flagged after this call count on the next
            // one.
            bi->StaticLightsUpdated = false;
        }
        return updateFence;
    }
}

internal struct StaticBatchInfo
{
    internal enum StaticBatchId : int
    {
        Normal = 0,
        Recent = 1,
    }

    public Bounds InfluenceBounds;
    public StaticBatchId BatchId;
    public bool StaticLightsUpdated;

    public StaticBatchInfo(Bounds influenceBounds, StaticBatchId batchId)
    {
        InfluenceBounds = influenceBounds;
        BatchId = batchId;
        StaticLightsUpdated = false;
    }
}

/*
 * Derives a creature's scale, dimensions and local transform from a placeable's collider bounds.
 * DeriveDefaultScaleFromPlaceable snaps the length of the bounds' horizontal diagonal to a scale
 * through SnapScale. DeriveDimensionsFromPlaceable divides the bounds height and diagonal by that
 * scale to build the model cylinder. ApplyTransform takes the same scale as a parameter, undoes it
 * on the root transform and shifts the root so the model sits over the origin.
 */
using Unity.Mathematics;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using UnityEngine;

public static class CreatureDataFromPlaceableHelpers
{
    /// <summary>
    /// All four points lie on the y axis, with head and torch at the top and spell and hit at half
    /// height; for example, height 2 gives y values 2, 2, 1 and 1.
    /// </summary>
    public static void CalcKeyPositionsForPlaceable(float height, out float3 headPos, out float3 torchPos, out float3 spellPos, out float3 hitPos)
    {
        float mid = height / 2;
        headPos = new float3(0, height, 0);
        torchPos = new float3(0, height, 0);
        spellPos = new float3(0, mid, 0);
        hitPos = new float3(0, mid, 0);
    }

    public static float DeriveDefaultScaleFromPlaceable(in PlaceableData placeableData)
    {
        // - Scale =-

        Bounds bounds = placeableData.ColliderBoundsBound;
        // A 1 by 1 footprint gives a diagonal of about 1.414, which SnapScale turns into 2.098 and
        // then rounds down to 2.
        float baseRadius = math.length(((float3)bounds.size).xz);
        return SnapScale(baseRadius);
    }
    
    public static void DeriveDimensionsFromPlaceable(ref PlaceableData placeableData, out float defaultScale, out float baseRadius, out float height, out CreatureCylinderBounds baseCylinderBounds, out CreatureCylinderBounds modelCylinderBounds)
    {
        float3 modelBoundOffset = float3.zero;
        
        Bounds bounds;
        float2 xz;
        {   // - Scale =-

            bounds = placeableData.ColliderBoundsBound;
            float3 len = bounds.size;
            // The x/z extents are kept for the model cylinder, whose radius is half their diagonal
            // divided by the scale.
            xz = len.xz;
            defaultScale = DeriveDefaultScaleFromPlaceable(in placeableData);
            // The base radius is a fixed value and does not depend on the bounds.
            baseRadius = 0.59f;
            // Height is expressed in units of the scale; for example, bounds 3 high with scale 2
            // give 1.5.
            height = len.y / defaultScale;
        }

        {
            // - ModelCylinderBounds -
            modelCylinderBounds = new CreatureCylinderBounds(modelBoundOffset, height, math.length(xz) / (2f * defaultScale));
        }

        // - BaseCylinderBounds -
        baseCylinderBounds = default;
    }

    public static void ApplyTransform(Transform rootTransform, in PlaceableData placeableData, float defaultScale)
    {
        // A ratio near 1 means the bounds lie almost wholly on one side of zero on that axis, so
        // the whole center offset is used; a ratio between 0.5 and 0.9 gives half of it, and a
        // lower ratio gives none.
        float WorkComponent(float ratio, float center) => ratio switch
        {
            > 0.9f => center,
            > 0.5f => center / 2f,
            _ => 0f
        };
        
        {   // - Set Local Position/Scale/Orientation -
            Bounds bounds = placeableData.ColliderBoundsBound;
            float3 boundsMin = bounds.min;
            // Per axis, this is how far the bounds reach below zero and how far above; the ratio
            // is one minus the smaller reach over the larger. For example, min x -0.05 and max x
            // 1.0 give 0.95, so the full center x of 0.475 is used.
            float2 abs_boundsMin = math.abs(math.min(boundsMin, float3.zero)).xz;
            float3 boundsMax = bounds.max;
            float2 abs_boundsMax = math.abs(math.max(boundsMax, float3.zero)).xz;
            (float xRatio, float zRatio) = 1f - math.min(abs_boundsMin , abs_boundsMax) / math.max(abs_boundsMin,abs_boundsMax);
            // The lift is the part of the bounds below zero, scaled, plus 0.075; for example, min
            // y -0.3 with scale 2 gives 0.225.
            rootTransform.localPosition = new Vector3(WorkComponent(xRatio, bounds.center.x) / defaultScale, math.max(0, -bounds.min.y / defaultScale) + 0.075f, WorkComponent(zRatio, bounds.center.z) / defaultScale);
            rootTransform.localScale = new float3(1f / defaultScale);
            // The placeable's orientation offset is turned by 180 degrees and applied negated
            // about y.
            int orientationOffset = placeableData.OrientationOffset + 180;
            rootTransform.localRotation = Quaternion.Euler(0, -orientationOffset, 0);
        }
    }

    /// <summary>
    /// Scales by 1.48333 and returns 0.5 below 0.5; otherwise rounds down only when the fraction is
    /// under 0.22, else up, clamped to 0..4. For example, 1.5 becomes 2.225, whose fraction 0.225
    /// rounds up to 3.
    /// </summary>
    private static float SnapScale(float srcScale)
    {
        float scaled = srcScale * 1.48333f;
        if (scaled < 0.5)
        {
            return 0.5f;
        }

        if (math.frac(scaled) < 0.22f)
        {
            return math.clamp(math.floor(scaled),0f,4f);
        }

        return math.clamp(math.ceil(scaled),0f,4f);
    }
}        

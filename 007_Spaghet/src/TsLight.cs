/*
 * Serializable snapshot of a realtime point or spot light's settings, with helpers that pack color
 * and intensity into one value. ColorAndIntensity keeps intensity in the color's alpha channel,
 * and GpuData pairs that float4 with a float4 of position and range. TryCreate accepts only
 * unbaked point or spot lights. PrototypeEqual reports whether a Unity light has the same kind,
 * color, cookie, range, angles and intensity as a stored TsLight.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

[Serializable]
public class TsLight
{
    public struct ColorAndIntensity : IEquatable<ColorAndIntensity>
    {
        public Color Color;
        /// <summary>
        /// Intensity is not stored separately; it is the alpha of Color.
        /// </summary>
        public float Intensity => Color.a;

        /// <summary>
        /// Black with zero intensity.
        /// </summary>
        public static ColorAndIntensity Null = new ColorAndIntensity(Color.black, 0f);

        public ColorAndIntensity( Light light )
        {
            var c = light.color;
            // Example: color (1, 0.5, 0, 1) with intensity 3 is stored as (1, 0.5, 0, 3).
            c.a   = light.intensity;
            Color = c;
        }

        public ColorAndIntensity( Color color, float intensity )
        {
            // The incoming color's alpha is discarded and replaced by the intensity.
            color.a = intensity;
            Color   = color;
        }

        public bool Equals( ColorAndIntensity other )
        {
            // Unity's Color equality uses a small tolerance, so colors that differ only slightly
            // count as equal.
            return Color == other.Color && Intensity == other.Intensity;
        }

        /// <summary>
        /// r, g, b and intensity map to x, y, z and w.
        /// </summary>
        public float4 ToFloat4() { return (Vector4)Color; }
    }

    public readonly struct GpuData
    {
        public readonly float4 ColorAndIntensity;
        public readonly float4 PositionAndRange;

        public GpuData( float4 colorAndIntensity, float3 position, float range )
        {
            ColorAndIntensity  = colorAndIntensity;
            // w carries the range, so position and range reach the GPU as one float4.
            PositionAndRange = new float4(position, range);
        }

        public GpuData( ColorAndIntensity colorAndIntensity, float3 position, float range )
        {
            ColorAndIntensity  = colorAndIntensity.ToFloat4();
            PositionAndRange = new float4(position, range);
        }

        public override string ToString()
        {
            var cai = ColorAndIntensity;
            var pr  = PositionAndRange;

            // Example output: TsLight.GpuData{ col=[1,0.5,0] i=3 pos=[0,2,0] r=10 }.
            return $"TsLight.GpuData" + '{'
                   + $" col=[{cai.x},{cai.y},{cai.z}] i={cai.w}"
                   + $" pos=[{pr.x},{pr.y},{pr.z}] r={pr.w}"
                   + " }";
        }
    }

    public enum LightKind
    {
        /// <summary>
        /// Any Unity light type other than point or spot maps here and is rejected by
        /// IsCompatibleWithPlaceables.
        /// </summary>
        Unknown,
        Point,
        Spot
    }

    [SerializeField]
    public LightKind Kind;

    /// <summary>
    /// Keeps the light color's own alpha; intensity is kept in its own field.
    /// </summary>
    [SerializeField]
    public Color Color;

    [SerializeField]
    public float Range;

    [SerializeField]
    public Texture LightCookie;

    [SerializeField]
    public float LightCookieSize;

    [SerializeField]
    public float SpotAngle;

    [SerializeField]
    public float InnerSpotAngle;

    [SerializeField]
    public float Intensity;

    /// <summary>
    /// Copies settings without checking compatibility; TryCreate does that check first.
    /// </summary>
    private static TsLight Create( Light light )
    {
        return new TsLight
        {
            Kind             = TsLightKindOfUnityLight(light),
            Color            = light.color,
            Range            = light.range,
            Intensity        = light.intensity,
            LightCookie      = light.cookie,
            LightCookieSize  = light.cookieSize,
            SpotAngle        = light.spotAngle,
            InnerSpotAngle   = light.innerSpotAngle
        };
    }

    public static bool TryCreate( Light light, out TsLight tsLight )
    {
        if (IsCompatibleWithPlaceables(light))
        {
            tsLight = Create(light);
            return true;
        }

        // On refusal the out value is null.
        tsLight = null;
        return false;
    }

    public static bool IsCompatibleWithPlaceables( Light light ) {
        // Baked lights are refused even when they are point or spot lights.
        return !light.bakingOutput.isBaked
               && TsLightKindOfUnityLight(light) != LightKind.Unknown;
    }

    public bool PrototypeEqual( Light other ) { return PrototypeEqual(this, other); }

    public static bool PrototypeEqual( TsLight a, Light b )
    {
        // Color uses Unity's tolerant equality, while cookie size, angles, range and intensity
        // must match exactly as floats.
        return TsLightKindOfUnityLight(b) == a.Kind
               && a.Color == b.color
               && a.LightCookie == b.cookie
               && a.LightCookieSize == b.cookieSize
               && a.InnerSpotAngle == b.innerSpotAngle
               && a.Range == b.range
               && a.SpotAngle == b.spotAngle
               && a.Intensity == b.intensity;
    }

    public static LightKind TsLightKindOfUnityLight( Light light )
    {
        switch (light.type) {
            case LightType.Point: return LightKind.Point;
            case LightType.Spot: return LightKind.Spot;
            default: return LightKind.Unknown;
        }
    }
}

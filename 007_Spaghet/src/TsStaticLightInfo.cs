/*
 * Record of a light fixed relative to the asset root: prototype index, kind, rigid transform from
 * the root, packed color and intensity, range and spot angle. Only the prototype index can change
 * after construction.
 */
using Unity.Mathematics;

public struct TsStaticLightInfo
{
    public int LightPrototypeIndex;
    public readonly TsLight.LightKind Kind;
    public readonly RigidTransform TransformFromRoot;
    public readonly TsLight.ColorAndIntensity LightColorAndIntensity;
    public readonly float Range;
    public readonly float SpotAngle;

    /// <summary>
    /// The transform parameter comes before kind, unlike the field order, so calls must follow this
    /// order.
    /// </summary>
    public TsStaticLightInfo(
        int lightPrototypeIndex,
        RigidTransform transform,
        TsLight.LightKind kind,
        TsLight.ColorAndIntensity lightColorAndIntensity,
        float range,
        float spotAngle)
    {
        LightPrototypeIndex    = lightPrototypeIndex;
        Kind                   = kind;
        TransformFromRoot      = transform;
        LightColorAndIntensity = lightColorAndIntensity;
        Range                  = range;
        SpotAngle              = spotAngle;
    }
}

/*
 * On Start, publishes two animation curve textures to all shaders. Each frame it advances a shared
 * shader clock by the frame delta while TimeIsProgressing is true. It then pushes one vector per
 * curve holding that time, the constant 2 and the texture's height. Time exposes the same static
 * clock.
 */
using Bounce.Singletons;
using DataModel;
using UnityEngine;
using UnityEngine.Serialization;

public class GlobalShaderData : SimpleSingletonBehaviour<GlobalShaderData>, ITimeProvider
{
    [FormerlySerializedAs("_curveTexture")] [SerializeField]
    Texture2D _dropInAnimationCurveTexture;
    
    [SerializeField]
    Texture2D _additiveAnimationCurveTexture;

    public static float ShaderTime;
    
    public float Time => ShaderTime;

    public void Start()
    {
        Shader.SetGlobalTexture("PlacableCurves", _dropInAnimationCurveTexture);
        Shader.SetGlobalTexture("AdditiveCurves", _additiveAnimationCurveTexture);
    }

    /// <summary>
    /// Static, so pausing freezes the clock for every consumer while the vectors keep being set.
    /// </summary>
    public static bool TimeIsProgressing = true;
    
    public void Update()
    {
        if(TimeIsProgressing)
            ShaderTime += UnityEngine.Time.deltaTime;
        Shader.SetGlobalVector("PlaceableCurveData", new Vector4(ShaderTime, 2f, _dropInAnimationCurveTexture.height, 0f));
        Shader.SetGlobalVector("AdditiveCurveData", new Vector4(ShaderTime, 2f, _additiveAnimationCurveTexture.height, 0f));
    }
}

/*
 * Bundles a position, tilt, rotation, zoom and hide-plane height under an id. Both constructors
 * set IsValid to true, so only default(CutsceneData) reads as invalid. The second constructor
 * draws a fresh random id instead of taking one.
 */
using System;
using Bounce.Unmanaged;
using Unity.Mathematics;

public struct CutsceneData
{
    /// <summary>
    /// Readonly and set only in the constructors, so it cannot be switched back on an existing
    /// value.
    /// </summary>
    public readonly bool IsValid;
    public NGuid Guid;
    public float3 Position;
    public float TiltEuler;
    public float RotationEuler;
    public float Zoom;
    public float HidePlaneHeight;

    public CutsceneData(NGuid guid, float3 pos, float tilt, float rotation, float zoom, float hidePlaneHeight)
    {
        IsValid = true;
        Guid = guid;
        Position = pos;
        RotationEuler = rotation;
        TiltEuler = tilt;
        Zoom = zoom;
        HidePlaneHeight = hidePlaneHeight;
    }

    public CutsceneData(float3 pos, float tilt, float rotation, float zoom, float hidePlaneHeight)
    {
        IsValid = true;
        // Builds a new random System.Guid on each call, so two values built this way get different
        // ids.
        Guid = new NGuid(System.Guid.NewGuid());
        Position = pos;
        RotationEuler = rotation;
        TiltEuler = tilt;
        Zoom = zoom;
        HidePlaneHeight = hidePlaneHeight;
    }
}

/*
 * Mutable pair of a shader state reference and a 3D position, with a Deconstruct so callers can
 * unpack it as a tuple.
 */
using DataModel;
using Unity.Mathematics;

public struct ShaderStateAndPosition
{
    public ShaderStateRef ShaderStateRef;
    public float3 Position;

    public ShaderStateAndPosition(ShaderStateRef shaderStateRef, float3 position)
    {
        ShaderStateRef = shaderStateRef;
        Position = position;
    }

    public void Deconstruct(out ShaderStateRef shaderStateRef, out float3 position)
    {
        shaderStateRef = ShaderStateRef;
        position = Position;
    }
}

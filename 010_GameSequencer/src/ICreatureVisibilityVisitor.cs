/*
 * A visitor that takes a position and a by-reference shader state and returns a bool.
 */
using Unity.Mathematics;

public interface ICreatureVisibilityVisitor
{
    bool Visit(float3 position, ref DataModel.ShaderState shaderState);
}

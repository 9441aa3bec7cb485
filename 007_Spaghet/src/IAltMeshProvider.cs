/*
 * Lets an implementer hand out an alternative Unity Mesh on request.
 */
using UnityEngine;

public interface IAltMeshProvider
{
    Mesh GetAltMesh();
}

/*
 * Plain struct holding two damping values, one linear and one angular.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Collider = Unity.Physics.Collider;
using Material = Unity.Physics.Material;
using MeshCollider = UnityEngine.MeshCollider;

public struct PhysicsDamping
{
   public float Linear;
   public float Angular;
}

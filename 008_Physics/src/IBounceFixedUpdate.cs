/*
 * Contract for registering a fixed-update step. Implementers receive a FixedUpdateCreator by
 * reference, and the step is a Cdecl unmanaged-callable delegate taking FixedUpdateState by
 * reference.
 */
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using static BouncePhysics;
using Collider = Unity.Physics.Collider;

public interface IBounceFixedUpdate
{
   [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
   delegate void FixedUpdateDelegate(ref FixedUpdateState state);
   void OnRegisterFixedUpdate(ref FixedUpdateCreator fixedUpdateCreator);
}

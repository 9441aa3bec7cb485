using System;
using static BrSerialize; 
using Bounce.Singletons;
using Bounce.Unmanaged;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = Unity.Mathematics.Random;

namespace DataModel
{
} 

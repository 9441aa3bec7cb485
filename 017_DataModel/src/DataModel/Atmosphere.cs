using System;
using static BrSerialize; 
using Bounce.Singletons;
using Bounce.TaleSpire.DataModel.Runtime;
using Bounce.Unmanaged;
using DataModel.ZoneStreaming;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = Unity.Mathematics.Random;
using static Bounce.Placeable.Placeable;
using static Boixels.BoixelsUtils;
using static Boixels.Boixels;

namespace DataModel
{
} 

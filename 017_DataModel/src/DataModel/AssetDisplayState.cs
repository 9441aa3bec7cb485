using UnityEngine;
using Bounce.Unmanaged;
using Unity.Mathematics;
using static Bounce.Mathematics.Extensions;
namespace DataModel
{
    /// <summary>
    /// Packs display timing and curve choices for a shader.
    /// </summary>
    public struct AssetDisplayState
    {
	    public readonly float TimeApplied;
	    public readonly float TimeOffset;
	    public readonly byte Curve;
	    public readonly byte Type;

	    public AssetDisplayState(byte curve, byte type, float timeApplied, float timeOffset)
	    {
		    Curve = curve;
		    Type = type;
		    TimeOffset = timeOffset;
		    TimeApplied = timeApplied;
	    }

	    public Vector4 PackForShader()
	    {
		    // Hackiness ensues, x component is computed in a shader because the time can be animated so
		    // it cant be passed across via script
		    return new Vector4(TimeApplied - TimeOffset, UnityEngine.Random.Range(0f, 1f), Curve, Type);
	    }
    }
}

/*
 * Maps named layers to Unity.Physics CollisionFilter bit masks. Bits 0 to 29 are user layers, bit
 * 30 marks ignored colliders and bit 31 marks queries. Every layer filter collides with the query
 * bit, so a query filter reaches a layer just by setting that layer's bit in CollidesWith. Layer
 * names and interaction masks come from a settings asset that is loaded lazily from Resources.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Assertions;
using Bounce;
using Unity.Mathematics;

[Serializable]
public struct BouncePhysicsLayer
{
    [SerializeField] public int layerIndex;
    /// <summary>
    /// Goes through GetCollisionFilterByLayerIndex, so layerIndex must lie between 0 and 29.
    /// </summary>
    public static implicit operator CollisionFilter(BouncePhysicsLayer val) => BouncePhysicsLayers.GetCollisionFilterByLayerIndex(val.layerIndex);
}

[CreateAssetMenu(fileName = "BouncePhysicsLayers", menuName = "BouncePhysics/LayerSettings")]
public class BouncePhysicsLayers : ScriptableObject
{
    public const int USER_DEFINED_LAYER_COUNT = 30;
    public const uint IGNORED_LAYER_ID = 1u << 30;
    public const uint QUERY_LAYER_ID = 1u << 31;

    /// <summary>
    /// CollidesWith has every bit set except bit 30, so this query reaches all user layers and the
    /// query bit but never ignored colliders.
    /// </summary>
    public static readonly CollisionFilter QueryAll = new CollisionFilter()
    {
        BelongsTo = QUERY_LAYER_ID,
        CollidesWith = 0b1011_1111_1111_1111_1111_1111_1111_1111,
        GroupIndex = 0
    };

    /// <summary>
    /// An empty CollidesWith mask means no other filter can pair with this one.
    /// </summary>
    public static readonly CollisionFilter IgnoredLayer = new CollisionFilter()
    {
        BelongsTo = IGNORED_LAYER_ID,
        CollidesWith = 0b0000_0000_0000_0000_0000_0000_0000_0000,
    };

    public string[] LayerNames = new string[32];

    public int[] LayerInteractions = new int[32];

    private const string _layerSettingsFile = "LayerSettings";


    private static BouncePhysicsLayers _layerSettings;

    public static BouncePhysicsLayers LayerSettings
    {
        get
        {
            if (_layerSettings == null)
            {
                // A cloned copy is cached, so runtime edits leave the asset unchanged. MarkChanged
                // clears the cache, and the next access loads the asset again.
                _layerSettings = Instantiate((BouncePhysicsLayers) Resources.Load(_layerSettingsFile, typeof(BouncePhysicsLayers)));
            }

            return _layerSettings;
        }
    }

    public void MarkChanged()
    {
        _layerSettings = null;
    }

    public static CollisionFilter GetCollisionFilterByLayerIndex(int layerIndex)
    {
        BDebug.AssertHard(layerIndex >= 0 && layerIndex < USER_DEFINED_LAYER_COUNT, $"Invalid layer id {layerIndex}");
        // Example: layer 3 with interactions 0b101 gives BelongsTo 8 and CollidesWith 0x80000005,
        // with the query bit added.
        return new CollisionFilter()
        {
            BelongsTo = 1u << layerIndex,
            CollidesWith = QUERY_LAYER_ID | (uint)LayerSettings.LayerInteractions[layerIndex],
            GroupIndex = 0
        };
    }

    public static CollisionFilter GetQueryFilterByLayerNames(params string[] layerNames)
    {
        uint val = 0;
        for (int i = 0, c = layerNames.Length; i < c; i++)
        {
            // Unknown names log an error and return a default filter whose BelongsTo is 0, so they
            // add no bits. An empty list yields a filter that collides with nothing.
            val |= GetCollisionFilterByLayerName(layerNames[i]).BelongsTo;
        }

        return new CollisionFilter()
        {
            BelongsTo = QUERY_LAYER_ID,
            CollidesWith = val,
            GroupIndex = 0
        };
    }

    public static CollisionFilter GetCollisionFilterByLayerName(string name)
    {
        var id = Array.IndexOf(LayerSettings.LayerNames, name);
        if (id == -1)
        {
            UnityEngine.Debug.LogError($"BouncePhysicsLayers: Could not find collision filter for '{name}'");
            return default;
        }

        return GetCollisionFilterByLayerIndex(id);
    }

	/// <summary>
	/// Unlike GetCollisionFilterByLayerIndex, these overloads run no range assert. A uint shift
	/// uses only the low five bits of its count, so index 32 sets bit 0.
	/// </summary>
	public static CollisionFilter GetQueryFilterByLayerIndices(int layerIndex)
	{
		return new CollisionFilter
		{
			BelongsTo = QUERY_LAYER_ID,
			CollidesWith = 1u << layerIndex,
			GroupIndex = 0,
		};
	}

	public static CollisionFilter GetQueryFilterByLayerIndices(int layerIndex0, int layerIndex1)
	{
		return new CollisionFilter
		{
			BelongsTo = QUERY_LAYER_ID,
			CollidesWith = 1u << layerIndex0 | 1u << layerIndex1,
			GroupIndex = 0,
		};
	}

	public static CollisionFilter GetQueryFilterByLayerIndices(int layerIndex0, int layerIndex1, int layerIndex2)
	{
		return new CollisionFilter
		{
			BelongsTo = QUERY_LAYER_ID,
			CollidesWith = 1u << layerIndex0 | 1u << layerIndex1 | 1u << layerIndex2,
			GroupIndex = 0,
		};
		
	}

	public static CollisionFilter GetQueryFilterByLayerIndices(int[] layerIndicies)
    {
        uint bit = 0;
        for (int i = 0, c = layerIndicies.Length; i < c; i++)
        {
            bit |= 1u << layerIndicies[i];
        }

        return new CollisionFilter
        {
            BelongsTo = QUERY_LAYER_ID,
            CollidesWith = bit,
            GroupIndex = 0,
        };
    }
}

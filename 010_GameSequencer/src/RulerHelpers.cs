/*
 * Helpers for finding the point under the pointer and for picking the least of several floats.
 * Pointer positions come either from a physics ray against the tile, mat, creature and prop layers
 * or from a plane. Both fall back to the build-height position, and each result is lifted 0.05 up.
 */
using UnityEngine;
using Unity.Mathematics;
using Ray = UnityEngine.Ray;
using Bounce.Unmanaged;
using Plane = UnityEngine.Plane;

public static class RulerHelpers {

    static Unity.Physics.CollisionFilter _tmcQuery;
    /// <summary>
    /// The filter is built on first access and cached; while it stays empty, the lookup repeats.
    /// </summary>
    static Unity.Physics.CollisionFilter _tileAndMatAndCreatureQuery { get {if (_tmcQuery.IsEmpty) { _tmcQuery = BouncePhysicsLayers.GetQueryFilterByLayerNames(new string[]{"Tile", "Board Mat", "Creature", "Props"}); } return _tmcQuery; } }
    
    public static Unity.Mathematics.float3 GetPointerPos() { 
        if (CameraController.Raycast.GetRayPoint(out var hitInfo, _tileAndMatAndCreatureQuery)) { 
            return hitInfo.point + new float3(0, 0.05f, 0); 
        } 
        return MouseManager.CalculateBuildHeightPosition()+new float3(0, 0.05f, 0); 
    }

    public static Unity.Mathematics.float3 GetPointerPos(UnityEngine.Plane plane) { 
            var ray = CameraController.GetCameraRay();
            // A miss, such as a ray parallel to the plane or pointing away from it, uses the
            // build-height fallback.
            if(plane.Raycast(ray, out float dist)) { 
                return (Unity.Mathematics.float3)ray.GetPoint(dist) + new Unity.Mathematics.float3(0, 0.05f, 0); 
            } else { 
                return MouseManager.CalculateBuildHeightPosition()+new Unity.Mathematics.float3(0, 0.05f, 0);
            }
    }

    /// <summary>
    /// The public overloads discard the minimum value and return only its index.
    /// </summary>
    public static int IndexOfSmallest(float a, float b, float c) { 
        return IndexOfSmallest(a, b, c, out float d);
    } 

    public static int IndexOfSmallest(float a, float b, float c, float d) { 
        return IndexOfSmallest(a, b, c, d, out float result);
    } 

    public static int IndexOfSmallest(float a, float b, float c, float d, float e) { 
        return IndexOfSmallest(a, b, c, d, e, out float result);
    } 

    static int IndexOfSmallest(float a, float b, float c, out float val) { 
        int indexOfSmallest = 0;
        float valueOfSmallest = a;

        // Strict < keeps the earlier index on ties, so (3, 1, 1) gives 1. A NaN never replaces the
        // current smallest, so a NaN in a keeps index 0.
        if (b < valueOfSmallest) {
            indexOfSmallest = 1;
            valueOfSmallest = b;
        }

        if (c < valueOfSmallest) {
            indexOfSmallest = 2;
            valueOfSmallest = c;
        }

        val = valueOfSmallest;

        return indexOfSmallest;
    } 

    static int IndexOfSmallest(float a, float b, float c, float d, out float val) { 
        // Each larger overload reuses the next smaller one and only tests its last argument
        // against the running minimum.
        int indexOfSmallest = IndexOfSmallest(a, b, c, out val);

        if (d < val) {
            indexOfSmallest = 3;
            val = d;
        }

        return indexOfSmallest;
    } 

    static int IndexOfSmallest(float a, float b, float c, float d, float e, out float val) { 

        int index  = IndexOfSmallest(a, b, c, d, out val);

        if (e < val) {
            index = 4;
            val = e;
        }

        return index;
    } 

} 

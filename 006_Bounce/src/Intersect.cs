/*
 * Geometric intersection tests: a ray against a sphere, giving both crossing points and their
 * distances along the ray, and an axis-aligned box against a sphere.
 */
using Unity.Mathematics;
using UnityEngine;

public static class Intersect {
	public static bool LineSphere(Ray ray, in float3 sphereCenter, float sphereRadius, out float3 intersectionPoint1, out float3 intersectionPoint2) {
		return LineSphere(ray, sphereCenter, sphereRadius, out intersectionPoint1, out _, out intersectionPoint2, out _);
	}
	
	public static bool LineSphere(Ray ray, in float3 sphereCenter, float sphereRadius, out float3 intersectionPoint0, out float m0, out float3 intersectionPoint2, out float m1) {
		// b is the distance along the ray to the point nearest the centre, and c the squared
		// distance from the centre to the line; Unity's Ray keeps its direction normalised.
		var m = sphereCenter - (float3)ray.origin;
		var b = math.dot(m, ray.direction);
		var c = math.dot(m, m) - (b * b);
		
		if (c > (sphereRadius * sphereRadius)){
			intersectionPoint2 = intersectionPoint0 = default;
			m0 = m1 = 0;
			return false;
		}
		
		float delta = math.sqrt(sphereRadius * sphereRadius - c);

		// When the origin is inside the sphere, the sign flips so m0 is the forward hit. E.g.
		// x-axis ray from the origin, radius 2: centre (5,0,0) gives m0 3, m1 7; centre (1,0,0)
		// gives m0 3, m1 -1.
		if (b < delta + float.Epsilon) {
			delta = -delta;
		}
		
		m0 = b - delta;
		m1 = b + delta;

		intersectionPoint0 = (float3)ray.origin + ((float3)ray.direction * m0);
		intersectionPoint2 = (float3)ray.origin + ((float3)ray.direction * m1);
		return true;
	}

	public static bool BoundsSphere(in Bounds bounds, BoundingSphere boundingSphere){
		// Subtracts the squared distance from the centre to the box, axis by axis, from r²; an
		// exact touch returns false.
		float d = Pow2(boundingSphere.radius);
		var c = boundingSphere.position;
        var min = bounds.min;
        var max = bounds.max;
		if (c.x < min.x) d -= Pow2(c.x - min.x);
		else if (c.x > max.x) d -= Pow2(c.x - max.x);
		if (c.y < min.y) d -= Pow2(c.y - min.y);
		else if (c.y > max.y) d -= Pow2(c.y - max.y);
		if (c.z < min.z) d -= Pow2(c.z - min.z);
		else if (c.z > max.z) d -= Pow2(c.z - max.z);
		return d > 0;
	}

	internal static float Pow2(float x) => x * x;
}

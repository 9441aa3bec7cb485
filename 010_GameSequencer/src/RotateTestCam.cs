/*
 * When a click is released over this object, turns Target by Angle degrees about the world up axis
 * and clears any tilt.
 */
using Bounce.Singletons;

using UnityEngine;


public class RotateTestCam : MonoBehaviour
{
	public Transform Target;
	public float Angle;

	void OnMouseUpAsButton()
	{
		float y = Target.transform.rotation.eulerAngles.y;
		y += Angle;
		Target.transform.rotation = Quaternion.Euler(0, y, 0);
	}
}

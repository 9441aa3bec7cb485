/*
 * Registers a Vector2 input processor with the Input System when the game starts, so bindings can
 * name it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class Vector2ValueFalloffProcessor : InputProcessor<Vector2> {
	public float falloffMultiplier = 0.3f;
	private Unity.Mathematics.float2 fallOffValue = Unity.Mathematics.float2.zero;
	[SerializeField] private AnimationCurve falloff;
	[SerializeField] private float fallIn;
	[SerializeField] private float fallOut;

	[RuntimeInitializeOnLoadMethod]
	private static void Initialize() { InputSystem.RegisterProcessor<Vector2ValueFalloffProcessor>(); }
	
	/// <summary>
	/// Returns the input value as given.
	/// </summary>
	public override Vector2 Process(Vector2 value, InputControl control) {
		return value;
	}
}

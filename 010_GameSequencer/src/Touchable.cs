/*
 * Subclass of the UI Text component that adds no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Touchable : Text
{
	protected override void Awake()
	{
		base.Awake();
	}
}

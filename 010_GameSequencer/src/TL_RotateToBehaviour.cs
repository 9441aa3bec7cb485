/*
 * Per-clip data for the rotate-to mixer: the transform to turn, the creature whose target it
 * faces, and the turn and height curves.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class TL_RotateToBehaviour : PlayableBehaviour
{
    public Transform Target;
    public Creature Creature;
    public AnimationCurve VerticalFlair;
    public AnimationCurve TurnCurve;
    public Transform RotationTransform;

    public override void OnGraphStart(Playable playable)
    {
    }
}

using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ControlTransitionBehaviour : PlayableBehaviour
{
    /// <summary>
    /// Values one clip gives the transition mixer.
    /// </summary>
    public int transitionState = 0;
    /// <summary>
    /// Weighted by the clip's blend weight in the mixer.
    /// </summary>
    public float transition = 1f;
}

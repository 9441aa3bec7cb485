using System;

using UnityEngine;
using UnityEngine.Playables;

namespace Selrarel.TimelineEvents
{
    /// <summary>
    /// The behaviour of one event clip. TargetObject is the object bound to the clip's track,
    /// handed over by TimelineEventClip when the clip's playable is made; it is not serialized with
    /// the clip's template.
    /// </summary>
    [Serializable]
    public class TimelineEventBehaviour : PlayableBehaviour
    {
        [NonSerialized]
        public GameObject TargetObject;
    }
}

/*
 * An empty behaviour that serves as the event track's mixer and adds no mixing logic.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Selrarel.TimelineEvents
{

    public class TimelineEventMixerBehaviour : PlayableBehaviour
    {

    }
}

// Stand-in for PlayableAsset (engine core): an asset that makes playables, plain.
using UnityEngine;

namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
    }
}

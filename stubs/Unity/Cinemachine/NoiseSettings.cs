// Stand-in for NoiseSettings (Cinemachine package): a camera noise profile, plain; a blank profile has no noise channels, so its signal is no movement.
using UnityEngine;

namespace Cinemachine
{
    public sealed class NoiseSettings : ScriptableObject
    {
        public void GetSignal(float timeSinceSignalStart, out Vector3 pos, out Quaternion rot)
        {
            pos = Vector3.zero;
            rot = Quaternion.identity;
        }
    }
}

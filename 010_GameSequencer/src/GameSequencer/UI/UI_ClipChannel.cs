/*
 * Draws one pin per key of an animation curve inside a clip, rebuilding the whole pin set from
 * scratch on each UpgradeChannel call.
 */
using UnityEngine;

namespace GameSequencer.UI
{
    public class UI_ClipChannel : FactoryItemBehaviour
    {
        [SerializeField]
        private FactoryInspectorSetup<UI_ClipPin> pinFactory;

        private void Awake()
        {
            pinFactory.Setup(2);
        }

        public void UpgradeChannel(int channel, AnimCurve curve, UI_SequenceClip clip)
        {
            pinFactory.ClearAll();

            for (var key = 0; key < curve.curve.keys.Length; key++)
            {
                var k =  curve.curve.keys;
                var pin = pinFactory.Hire();
                // Pin x is the key time times the UI scale, e.g. 1.5 s becomes 300, and the key
                // index and channel let the pin report edits back to the clip.
                pin.Setup(clip, UI_GameSequencer.TimeIntoUIPos(k[key].time), key, channel);
            }
        }
    }
}

/*
 * Links a sequencer clip to the scene's atmosphere through six numbered animation channels: 0 time
 * of day, 1 sun direction, 2 post-effect amount, 3 exposure, 4 fog multiplier and 5 water height.
 * Recording a key reads the live value from AtmosphereManager's reference data or from WaterPlane.
 * Playback pushes each sampled value back through the matching AtmosphereManager setter or
 * WaterPlane. The channel numbering in both methods has to stay in step, and both methods do
 * nothing while no AtmosphereManager instance exists.
 */
using System;

using UnityEngine;

using Bounce.Singletons;
using Bounce.ManagedCollections;
using TaleSpire.Atmosphere;

namespace GameSequencer
{
    [System.Serializable]
    public class AtmosphereClip : Clip
    {
        public string seri = "IsSerialized";

        /// <summary>
        /// Stores a linear key at localTime holding the channel's current live value; a channel
        /// number outside 0 to 5 records nothing.
        /// </summary>
        public override void AddChannelKeyLocalTime(int channel, float localTime)
        {
            if (SimpleSingletonBehaviour<AtmosphereManager>.HasInstance == false) return;

            if (channel == 0)
            {
                animChannels[channel].RecordLinear(localTime, AtmosphereManager.GetCurrentReferenceData().TimeOfDay);
            }
            else if (channel == 1)
            {
                animChannels[channel].RecordLinear(localTime, AtmosphereManager.GetCurrentReferenceData().SunDirection);
            }
            else if (channel == 2)
            {
                animChannels[channel].RecordLinear(localTime, AtmosphereManager.GetCurrentReferenceData().PostEffectAmount);
            }
            else if (channel == 3)
            {
                animChannels[channel].RecordLinear(localTime, AtmosphereManager.GetCurrentReferenceData().Exposure);
            }
            else if (channel == 4)
            {
                animChannels[channel].RecordLinear(localTime, AtmosphereManager.GetCurrentReferenceData().FogMultiplier);
            }
            else if (channel == 5)
            {
                animChannels[channel].RecordLinear(localTime, WaterPlane.CurHeight);
            }
        }

        /// <summary>
        /// Key sliding and scaling need no extra work for this clip, so these overrides are empty.
        /// </summary>
        public override void OnKeysSlide(float slideAmount) { }

        public override void OnScaleKeys(float scaleFactor) { }

        public override Color ClipColor
        {
            get { return BounceColors.green; }
        }

        protected override void OnAnimChannelUpdate(int channel, float value, float globalTime)
        {
            if (SimpleSingletonBehaviour<AtmosphereManager>.HasInstance == false) return;

            if (channel == 0)
            {
                AtmosphereManager.SetTimeOfDay(Mathfx.TrueMod(value, 1f));
            }
            else if (channel == 1)
            {
                AtmosphereManager.SetSunDirection(Mathfx.TrueMod(value, 1f));
            }
            else if (channel == 2)
            {
                // Clamp01 keeps the weight between 0 and 1, so a curve that overshoots to 1.3
                // applies 1, and one at -0.2 applies 0.
                AtmosphereManager.SetPostEffectWeight(Mathf.Clamp01(value));
            }
            else if (channel == 3)
            {
                AtmosphereManager.SetExposure(value);
            }
            else if (channel == 4)
            {
                AtmosphereManager.SetFogMultiplier(value);
            }
            else if (channel == 5)
            {
                WaterPlane.ChangeWaterLevel(value);
            }
        }
    }
}

/*
 * Asset describing a timed sound cue: a list of sub-events, each with a start time, volume, pitch
 * spread and clip choices, plus the cue's total length and spatial blend.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AudioEvent : ScriptableObject
{
    [Serializable]
    public class Event {
        public        float            startTime;
        public        string            name                = "event";
        public        float            pitchChangeAmount    = 0.05f;
        public        float            volume                 = 1f;
        public        List<AudioClip>    clips                 = new List<AudioClip>();
    }

    public        List<Event> _events             = new List<Event>();


    public        float        length                 = 1f;
    public        float        audio2Dto3D         = 1f;
}

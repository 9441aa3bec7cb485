/*
 * Defines atmosphere content and state: an asset listing day-cycle and post-effect definitions,
 * each keyed by a GUID string, and a reference object holding the live atmosphere settings. Every
 * setter on AtmosphereReferenceData raises IsDirty only when the stored value actually changes,
 * and HandleDirtyFlag lowers it again. GetAtmosphereData flattens the state into an AtmosphereData
 * that stores definitions as NGuids. SetAtmosphereData turns those NGuids back into definitions
 * through the day-cycle and effect databases.
 */
using System.Collections.Generic;

using UnityEngine;

using Bounce.Unmanaged;

using DataModel;
using Object = UnityEngine.Object;

namespace TaleSpire.Atmosphere
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "AtmosphereAsset", menuName = "Assets/AtmosphereAsset")]
    public class AtmosphereAsset : ScriptableObject
    {
        /// <summary>
        /// Source list read by DayCycleDatabase.Populate; there, any entry whose GUID repeats an
        /// earlier one is ignored.
        /// </summary>
        [SerializeField]
        public List<DayCycleData> DayCycleData = new List<DayCycleData>();

        [SerializeField]
        public List<EffectData> EffectData = new List<EffectData>();
    }

    [System.Serializable]
    public class DayCycleData
    {
        public string Name = "";
        public string GUID = "";

        public Gradient SkyColor = new Gradient();
        public Gradient SunColor = new Gradient();
        public Gradient SunLightColor = new Gradient();
        public Gradient FogAndAmbient  = new Gradient();
        public AnimationCurve SunLightIntencity = new AnimationCurve();
        public AnimationCurve DayCorrectionCurve = new AnimationCurve();

        private NGuid _nGUID;
        /// <summary>
        /// Parsed from GUID on first read and cached, so changing GUID afterwards does not change
        /// this value; a result equal to default is not cached and is parsed again on the next
        /// read.
        /// </summary>
        public NGuid nGUID
        {
            get
            {
                if(_nGUID == default)
                {
                    _nGUID = new NGuid(GUID);
                }
                return _nGUID;
            }
        }

        /// <summary>
        /// Samples both gradients at the same point and blends by time without clamping. With black
        /// from a, white from b and time 0.25, the result is a quarter grey, while time 1.5
        /// extrapolates past b.
        /// </summary>
        public static Color LerpGradient(Gradient a, Gradient b, float samplePoint, float time)
        {
            return Color.LerpUnclamped(a.Evaluate(samplePoint), b.Evaluate(samplePoint), time);
        }

        /// <summary>
        /// Same unclamped blend for curves: values 2 and 4 with time 0.5 give 3, and time 1.5 gives
        /// 5.
        /// </summary>
        public static float LerpCurve(AnimationCurve a, AnimationCurve b, float samplePoint, float time)
        {
            return Mathf.LerpUnclamped(a.Evaluate(samplePoint), b.Evaluate(samplePoint), time);
        }
    }

    [System.Serializable]
    public class EffectData
    {
        public string Name = "";
        public string GUID = "";
        public UnityEngine.Rendering.PostProcessing.PostProcessProfile _colorGradingData;

        private NGuid _nGUID;
        /// <summary>
        /// Cached lazily from GUID in the same way as DayCycleData.nGUID.
        /// </summary>
        public NGuid nGUID
        {
            get
            {
                if (_nGUID == default)
                {
                    _nGUID = new NGuid(GUID);
                }
                return _nGUID;
            }
        }
    }

    /// <summary>
    /// Float settings start at -1, so the first assignment of any other value, including 0, counts
    /// as a change. Floats are compared exactly, so assigning NaN marks the data dirty every time.
    /// </summary>
    [System.Serializable]
    public class AtmosphereReferenceData
    {
        /// <summary>
        /// Raised by any setter that stores a different value, and lowered only by HandleDirtyFlag.
        /// </summary>
        public bool IsDirty { get; private set; } = false;

        private NGuid _music;
        public NGuid Music
        {
            get { return _music; }
            set
            {
                if(_music != value)
                {
                    IsDirty = true;
                    _music = value;
                }
            }
        }

        private float _musicVolume = -1;
        public float MusicVolume
        {
            get { return _musicVolume; }
            set
            {
                if(MusicVolume != value)
                {
                    IsDirty = true;
                    _musicVolume = value;
                }
            }
        }


        private NGuid _ambientMusic;
        public NGuid AmbientMusic
        {
            get { return _ambientMusic; }
            set
            {
                if(_ambientMusic != value)
                {
                    IsDirty = true;
                    _ambientMusic = value;
                }
            }
        }

        private float _ambientVolume = -1;
        public float AmbientVolume
        {
            get { return _ambientVolume; }
            set
            {
                if(_ambientVolume != value)
                {
                    IsDirty = true;
                    _ambientVolume = value;
                }
            }
        }
 
        private DayCycleData _dayCycle;
        public DayCycleData DayCycle
        {
            get { return _dayCycle; }
            set
            {
                // Definitions are plain classes compared by reference, so an equal but separate
                // instance still counts as a change.
                if (_dayCycle != value)
                {
                    IsDirty = true;
                    _dayCycle = value;
                }
            }
        }

        private float _timeOfDay = -1;
        public float TimeOfDay
        {
            get { return _timeOfDay; }
            set
            {
                if(_timeOfDay != value)
                {
                    IsDirty = true;
                    _timeOfDay = value;
                }
            }
        }

        private float _sunDirection = -1;
        public float SunDirection
        {
            get { return _sunDirection; }
            set
            {
                if(_sunDirection != value)
                {
                    IsDirty = true;
                    _sunDirection = value;
                }
            }
        }

        private EffectData _posteffect;
        public EffectData Posteffect
        {
            get { return _posteffect; }
            set
            {
                if (_posteffect != value)
                {
                    IsDirty = true;
                    _posteffect = value;
                }
            }
        }

        private float _postEffectAmount = -1;
        public float PostEffectAmount
        {
            get { return _postEffectAmount; }
            set
            {
                if(_postEffectAmount != value)
                {
                    IsDirty = true;
                    _postEffectAmount = value;
                }
            }
        }

        private float _fogMultiplier = -1;
        public float FogMultiplier
        {
            get { return _fogMultiplier; }
            set
            {
                if (_fogMultiplier != value)
                {
                    IsDirty = true;
                    _fogMultiplier = value;
                }
            }
        }

        private float _exposure = -1;
        public float Exposure
        {
            get { return _exposure; }
            set
            {
                if(_exposure != value)
                {
                    IsDirty = true;
                    _exposure = value;
                }
            }
        }

        /// <summary>
        /// Builds a snapshot without touching IsDirty; a null day cycle or post effect is stored as
        /// the default NGuid.
        /// </summary>
        public AtmosphereData GetAtmosphereData()
        {
            var result = new AtmosphereData();

            result.music = Music;
            result.musicVolume = MusicVolume;
            result.ambientMusic = AmbientMusic;
            result.ambientVolume = AmbientVolume;
            result.dayCycle = DayCycle == null ? default : DayCycle.nGUID;
            result.timeOfDay = TimeOfDay;
            result.sunDirection = SunDirection;
            result.posteffect = Posteffect == null ? default : Posteffect.nGUID;
            result.postEffectAmount = _postEffectAmount;
            result.fogMultiplier = FogMultiplier;
            result.exposure = Exposure;

            return result;
        }

        /// <summary>
        /// Goes through the property setters, so IsDirty rises only if at least one field differs.
        /// A GUID missing from a database yields default, which clears that definition to null.
        /// </summary>
        public void SetAtmosphereData(AtmosphereData data, AtmosphereManager manager)
        {
            Music = data.music;
            MusicVolume = data.musicVolume;

            AmbientMusic = data.ambientMusic;
            AmbientVolume = data.ambientVolume;

            DayCycle = AtmosphereManager.DayCycleDatabase.GetItem(data.dayCycle);
            TimeOfDay = data.timeOfDay;
            SunDirection = data.sunDirection;

            Posteffect = AtmosphereManager.EffectDatabase.GetItem(data.posteffect);
            PostEffectAmount = data.postEffectAmount;

            FogMultiplier = data.fogMultiplier;
            Exposure = data.exposure;

        }

        /// <summary>
        /// Lowers the flag so the next differing assignment can be detected again.
        /// </summary>
        public void HandleDirtyFlag()
        {
            IsDirty = false;
        }
    }
}

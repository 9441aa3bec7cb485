// Stand-in for PlayableDirector (engine core): plays a timeline, plain; keeps its asset, bindings, time and state and sends played, paused and stopped, but plays nothing; while it plays, the player loop moves its time on by the frame's time, up to the asset's duration, where it holds.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private bool m_Playing;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset
        {
            get => m_PlayableAsset;
            set => m_PlayableAsset = value;
        }

        public double time { get; set; }

        /// <summary>The asset's duration; 0 without an asset.</summary>
        public double duration => m_PlayableAsset != null ? m_PlayableAsset.duration : 0d;

        public void Play()
        {
            m_Playing = true;
            LowLevel.PlayerLoop.RegisterDirector(this);
            played?.Invoke(this);
        }

        /// <summary>Called by the player loop each frame while registered; false once it no longer plays.</summary>
        internal bool Advance(float deltaTime)
        {
            if (!m_Playing || m_Destroyed) return false;
            time += deltaTime;
            if (duration > 0d && time > duration) time = duration;
            return true;
        }

        public void Pause()
        {
            if (!m_Playing) return;
            m_Playing = false;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (m_Playing) return;
            m_Playing = true;
            LowLevel.PlayerLoop.RegisterDirector(this);
            played?.Invoke(this);
        }

        public void Stop()
        {
            m_Playing = false;
            time = 0d;
            stopped?.Invoke(this);
        }

        public void Evaluate()
        {
        }

        public void SetGenericBinding(Object key, Object value) => m_Bindings[key] = value;

        public Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out Object value) ? value : null;
    }
}

// Stand-in for PlayableDirector (engine core): plays a timeline. It keeps its asset, bindings, time and state and sends
// played, paused and stopped; playing (or Evaluate) builds the asset's playable graph, and while it plays the player loop
// moves its time on by the frame's time, up to the asset's duration, where it holds, and runs the graph: each track's clips
// weigh 1 while the time is within them and 0 outside (no blends), a clip starts (OnBehaviourPlay) when the time enters it
// and pauses when it leaves, and the playing clips and then the track's mixer get ProcessFrame with the track's binding.
// Stop destroys the graph (OnGraphStop, OnPlayableDestroy). Nothing is drawn or animated by the stand-in itself.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        [SerializeField] private PlayableAsset m_PlayableAsset;
        private readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        private bool m_Playing;
        private Playable m_Root;
        private bool m_Evaluating;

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
            BuildGraph();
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
            EvaluateGraph();
            return true;
        }

        public void Pause()
        {
            if (!m_Playing) return;
            m_Playing = false;
            PauseGraph();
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
            if (m_Root.m_Node != null)
            {
                PauseGraph();
                foreach (PlayableNode node in m_Root.m_Node.All()) node.Call((b, p) => b.OnGraphStop(p));
                foreach (PlayableNode node in m_Root.m_Node.All()) node.Call((b, p) => b.OnPlayableDestroy(p));
                m_Root = default;
            }
            stopped?.Invoke(this);
        }

        /// <summary>Runs the graph at the current time; asked for while the graph runs (by one of its behaviours), the new time is run on the next frame.</summary>
        public void Evaluate()
        {
            BuildGraph();
            EvaluateGraph();
        }

        public void SetGenericBinding(Object key, Object value) => m_Bindings[key] = value;

        public Object GetGenericBinding(Object key) => key != null && m_Bindings.TryGetValue(key, out Object value) ? value : null;

        private void BuildGraph()
        {
            if (m_Root.m_Node != null || m_PlayableAsset == null) return;
            m_Root = m_PlayableAsset.CreatePlayable(new PlayableGraph(this), gameObject);
            if (m_Root.m_Node == null) return;
            foreach (PlayableNode node in m_Root.m_Node.All()) node.Call((b, p) => b.OnGraphStart(p));
        }

        private void PauseGraph()
        {
            if (m_Root.m_Node == null) return;
            foreach (PlayableNode node in m_Root.m_Node.All()) node.SetPlaying(false);
        }

        private void EvaluateGraph()
        {
            if (m_Root.m_Node == null || m_Evaluating) return;
            m_Evaluating = true;
            try
            {
                foreach (PlayableNode mixerNode in m_Root.m_Node.m_Inputs)
                {
                    if (mixerNode == null) continue;
                    var mixer = new Playable(mixerNode);
                    object playerData = GetGenericBinding(mixerNode.m_Track);
                    for (int i = 0; i < mixerNode.m_Inputs.Count; i++)
                    {
                        PlayableNode clip = mixerNode.m_Inputs[i];
                        if (clip == null) continue;
                        double local = time - clip.m_Start;
                        // A clip that ends with the timeline stays on while the director holds there.
                        bool active = local >= 0d && (local < clip.m_Duration || (time >= duration && local <= clip.m_Duration));
                        mixer.SetInputWeight(i, active ? 1f : 0f);
                        clip.m_Time = Math.Clamp(local, 0d, clip.m_Duration);
                        clip.SetPlaying(active);
                        if (active) clip.Call((b, p) => b.ProcessFrame(p, default, playerData));
                    }
                    mixerNode.SetPlaying(true);
                    mixerNode.m_Time = time;
                    mixerNode.Call((b, p) => b.ProcessFrame(p, default, playerData));
                }
            }
            finally
            {
                m_Evaluating = false;
            }
        }
    }
}

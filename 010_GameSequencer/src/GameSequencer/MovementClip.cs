/*
 * A movement clip samples a Transform's position into three per-axis curves while recording,
 * replays it by writing the evaluated position back during updates, and draws the recorded path as
 * a polyline gizmo. Keys are stored in clip-local time, so StartRecording must set StartTime
 * before any sample.
 */
using System;
using Shapes;
using UnityEngine;

namespace GameSequencer
{
    [Serializable]
    public class MovementClip : Clip
    {
        /// <summary>
        /// Minimum spacing between recorded samples, in the same units as the time passed to
        /// RecordMovement.
        /// </summary>
        private const float _RECORD_STEP = 0.2f;

        [SerializeField] private AnimCurve x = new AnimCurve();
        [SerializeField] private AnimCurve y = new AnimCurve();
        [SerializeField] private AnimCurve z = new AnimCurve();
        public string GUID = "";

        public Transform _temp;

        private bool _isRecording = false;
        private float _lastRecordedTime;

        public bool IsRecording => _isRecording;

        public override Color ClipColor => new Color(0.8f, 0.4f, 0.2f);

        public void StartRecording(float time)
        {
            StartTime = time;
            _isRecording = true;
            _lastRecordedTime = 0f;
        }

        public void EndRecording(float time)
        {
            EndTime = time;
            _isRecording = false;
        }

        public void RecordMovement(float time)
        {
            if (!_isRecording || _temp == null) return;
            
            var pos = _temp.position;
            // Samples only when more than the step has passed since the last sample, so samples
            // are at most one every 0.2.
            if (_lastRecordedTime + _RECORD_STEP < time)
            {
                var localTime = LocalTime(time);
                x.Record(localTime, pos.x);
                y.Record(localTime, pos.y);
                z.Record(localTime, pos.z);
                _lastRecordedTime = time;
                
                // Recording stops on its own once local time passes 10.
                if (localTime > 10f)
                {
                    EndRecording(localTime);
                }
            }
        }

        public override void OnUpdate(float globalTime, bool isPlaying)
        {
            EvaluateMovement(globalTime);
        }

        public override void OnExit(float globalTime)
        {
        }

        public override void OnEnter(float globalTime)
        {
            lane = 1;
        }

        private void EvaluateMovement(float time)
        {
            float localTime = LocalTime(time);
            // Assumes _temp is set, since it is written on every update while the clip is active.
            _temp.position = new Vector3(x.Evaluate(localTime), y.Evaluate(localTime), z.Evaluate(localTime));
        }

        private Vector3 EvaluatePosition(float localTime)
        {
            return new Vector3(x.Evaluate(localTime), y.Evaluate(localTime), z.Evaluate(localTime));
        }

        public override void OnKeysSlide(float slideAmount)
        {
        }

        public override void OnScaleKeys(float scaleFactor)
        {
        }

        public override void OnInitialize()
        {
        }

        public override void DrawWorldGizmos(float time, bool isPlaying)
        {
            // Samples 100 points from local 0 up to 0.99 of the duration; for Duration 5, the step
            // is 0.05 and the last point is at 4.95.
            var step = Duration / 100f;
            using (var pathBuilder = new PolylinePath())
            {
                for (int i = 0; i < 100; i++)
                {
                    pathBuilder.AddPoints(EvaluatePosition(step * i));
                }
                Draw.Polyline(pathBuilder, closed: false, thickness: 0.1f, color: Color.white);
            }
        }
    }
}

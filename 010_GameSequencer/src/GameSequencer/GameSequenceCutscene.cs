/*
 * A cutscene is a serializable document made of five lanes (camera, atmosphere and three creature
 * lanes) and a playback clock. Changing CurrentTime, whether directly or by Update while playing,
 * resamples every lane, which fires clip enter, update and exit hooks. Load reads JSON, and Save
 * writes it back after keeping a rotating backup of the previous file. InitializeClips must run
 * after loading and before sampling, because lanes and clips rebind to the manager and their lane
 * descriptions there.
 */
using System;
using System.IO;
using UnityEngine;

namespace GameSequencer
{
    [Serializable]
    public class GameSequenceCutscene
    {
        public enum Lanes
        {
            Camera,
            Atmosphere,
            Creature01,
            Creature02,
            _COUNT
        }

        public enum State
        {
            Stopped,
            Playing,
            Recording
        }

        public int Saves;
        public string fileName;
        public string combinedPath;
        public float sequenceLenght = 10f;
        /// <summary>
        /// These private fields are not serialized by JsonUtility, so a loaded cutscene starts at
        /// time 0 and stopped.
        /// </summary>
        private float _currentTime = 0f;
        private State _currentState = State.Stopped;

        public static GameSequenceCutscene Load(string path, string fileName)
        {
            var fullPath = Path.Combine(path, fileName);
            return Load(fullPath);
        }

        /// <summary>
        /// Returns null when the file is missing or the JSON yields no object. On success, the load
        /// path is recorded so that Save writes back to the same file.
        /// </summary>
        public static GameSequenceCutscene Load(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                var json = File.ReadAllText(fullPath);
                var data = JsonUtility.FromJson<GameSequenceCutscene>(json);
                if (data != null)
                {
                    data.fileName = Path.GetFileNameWithoutExtension(fullPath);
                    data.combinedPath = fullPath;
                    return data;
                }
            }
            return null;
        }

        public float CurrentTime
        {
            get => _currentTime;
            set
            {
                _currentTime = value;
                SampleAtCurrentTime(_currentTime);
            }
        }

        public bool IsPlaying => _currentState == State.Playing;

        public Lane<CameraCurveClip> cameraCurveClips = new Lane<CameraCurveClip>("Camera", new CameraCurveClipLane());

        public Lane<AtmosphereClip> atmosphereClips = new Lane<AtmosphereClip>("Atmosphere", new AtmosphereClipLane());

        public Lane<CreatureClip> creatureClips01 = new Lane<CreatureClip>("Creature 01", new CreatureClipLane());
        public Lane<CreatureClip> creatureClips02 = new Lane<CreatureClip>("Creature 02", new CreatureClipLane());
        public Lane<CreatureClip> creatureClips03 = new Lane<CreatureClip>("Creature 03", new CreatureClipLane());

        /// <summary>
        /// The clip is offered to every lane; lanes of another clip type find nothing to remove.
        /// </summary>
        public void DeleteClip(Clip clip)
        {
            cameraCurveClips.DeleteClipFromList(clip);
            atmosphereClips.DeleteClipFromList(clip);
            creatureClips01.DeleteClipFromList(clip);
            creatureClips02.DeleteClipFromList(clip);
            creatureClips03.DeleteClipFromList(clip);
        }

        public void RunAllGizmos(Camera cam)
        {
            cameraCurveClips.RunDrawGizmos(_currentTime, cam, IsPlaying);
            atmosphereClips.RunDrawGizmos(_currentTime, cam, IsPlaying);
            creatureClips01.RunDrawGizmos(_currentTime, cam, IsPlaying);
            creatureClips02.RunDrawGizmos(_currentTime, cam, IsPlaying);
            creatureClips03.RunDrawGizmos(_currentTime, cam, IsPlaying);
        }

        /// <summary>
        /// For each lane, enter and exit processing runs before the update, so a clip entering on
        /// this sample gets OnEnter before its first OnUpdate.
        /// </summary>
        public void SampleAtCurrentTime(float time)
        {
            cameraCurveClips.ProcessClipLists(time);
            cameraCurveClips.UpdateActiveClips(time, IsPlaying);
            atmosphereClips.ProcessClipLists(time);
            atmosphereClips.UpdateActiveClips(time, IsPlaying);
            creatureClips01.ProcessClipLists(time);
            creatureClips01.UpdateActiveClips(time, IsPlaying);
            creatureClips02.ProcessClipLists(time);
            creatureClips02.UpdateActiveClips(time, IsPlaying);
            creatureClips03.ProcessClipLists(time);
            creatureClips03.UpdateActiveClips(time, IsPlaying);
        }

        public void PlayFromStart()
        {
            // Time is set before the state changes, so this sample at 0 runs with IsPlaying still
            // reporting the previous state.
            CurrentTime = 0f;
            _currentState = State.Playing;
        }

        public void Stop()
        {
            _currentState = State.Stopped;
        }

        public void Play()
        {
            _currentState = State.Playing;
        }

        /// <summary>
        /// The clock only advances while playing, scaled by timeScale; for example, a 0.02 s frame
        /// at timeScale 0.5 adds 0.01. The Recording state leaves time unchanged.
        /// </summary>
        public void Update(float timeScale)
        {
            switch (_currentState)
            {
                case State.Playing:
                    CurrentTime += Time.deltaTime * timeScale;
                    break;
                case State.Stopped: break;
                case State.Recording: break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        public void InitializeClips(SequencerManager manager)
        {
            cameraCurveClips.InitializeList(manager);
            atmosphereClips.InitializeList(manager);
            InitializeCreatureLane(creatureClips01);
            creatureClips01.InitializeList(manager);
            InitializeCreatureLane(creatureClips02);
            creatureClips02.InitializeList(manager);
            InitializeCreatureLane(creatureClips03);
            creatureClips03.InitializeList(manager);
        }

        /// <summary>
        /// Gives the creature lane description its back reference, which AddClip and InjectClip
        /// need.
        /// </summary>
        private void InitializeCreatureLane(Lane<CreatureClip> lane)
        {
            if (lane.LaneInfo is CreatureClipLane creatureClipLane)
            {
                creatureClipLane.SetCreatureClipLane(lane);
            }
        }

        public void Save()
        {
            if (string.IsNullOrEmpty(fileName)) return;
            if (string.IsNullOrEmpty(combinedPath)) return;
            // Saves is incremented before writing, so the new count is stored in the file and
            // chooses the backup slot. Backups rotate through five suffixes, _BAK0 to _BAK4; for
            // example, save number 7 writes _BAK2.
            Saves++;
            if (File.Exists(combinedPath))
            {
                var text = File.ReadAllText(combinedPath);
                File.WriteAllText($"{combinedPath}_BAK{Saves % 5}", text);
            }
            File.WriteAllText(combinedPath, JsonUtility.ToJson(this, true));
        }
    }
}

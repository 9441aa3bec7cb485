/*
 * Checks that AudioManager plays an AudioEvent through its pooled AudioSourceFactoryItems and
 * tracks AvailableRobotsAmount. Play takes a robot at once. A pooled source is activated only
 * after frames have advanced past the sub-event's start time. Both the source and the robot are
 * given back once the event's length has elapsed. The second test shows that Play works on a
 * freshly created manager before any frame has run.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests016
{
    [Collection("016_UnityEngine")]
    public class AudioManagerTests
    {
        /// <summary>
        /// One sub-event at startTime with volume 0.5 and no pitch change, playing the single clip.
        /// The length bounds the whole event.
        /// </summary>
        private static AudioEvent MakeEvent(AudioClip clip, float startTime, float length)
        {
            var audioEvent = ScriptableObject.CreateInstance<AudioEvent>();
            audioEvent._events.Add(new AudioEvent.Event { startTime = startTime, volume = 0.5f, pitchChangeAmount = 0f, clips = { clip } });
            audioEvent.length = length;
            return audioEvent;
        }

        /// <summary>
        /// The includeInactive flag also finds pooled items, which are the inactive ones; keeping
        /// only activeSelf leaves the items currently playing.
        /// </summary>
        private static AudioSourceFactoryItem[] Playing(AudioManager manager)
            => manager.GetComponentsInChildren<AudioSourceFactoryItem>(true).Where(i => i.gameObject.activeSelf).ToArray();

        [Fact]
        public void EventPlaysThroughAPooledSourceAndReturnsIt()
        {
            AudioManager manager = AudioManager.Instance;
            Assert.Same(manager, AudioManager.Instance);

            // The prefab's sources are blank references; give each pooled item its own, as the
            // prefab would.
            var items = manager.GetComponentsInChildren<AudioSourceFactoryItem>(true);
            // The pool holds 20 items.
            Assert.Equal(20, items.Length);
            foreach (var item in items)
                PlayerLoop.FillSerializedReferences(item);

            PlayerLoop.RunFrame(0.01f);
            // After the first frame, 40 robots are free.
            Assert.Equal(40, manager.AvailableRobotsAmount);

            var clip = new AudioClip();
            AudioManager.Play(MakeEvent(clip, 0.05f, 0.5f), new Vector3(1, 2, 3));
            // Play takes one robot immediately, before any frame runs.
            Assert.Equal(39, manager.AvailableRobotsAmount);
            Assert.Empty(Playing(manager));

            // Not yet past the sub-event's start time.
            PlayerLoop.RunFrame(0.02f);
            Assert.Empty(Playing(manager));

            // 0.02 then 0.1 seconds after Play adds up to 0.12, which passes the 0.05 start time.
            // Pitch stays 1 because pitchChangeAmount is 0.
            PlayerLoop.RunFrame(0.1f);
            var playing = Assert.Single(Playing(manager));
            Assert.Same(clip, playing.AudioSource.clip);
            Assert.Equal(0.5f, playing.AudioSource.volume);
            Assert.Equal(1f, playing.AudioSource.pitch);
            Assert.Equal(new Vector3(1, 2, 3), playing.transform.position);

            // Past the event's length the source goes back to the pool and the robot is free.
            PlayerLoop.RunFrame(0.5f);
            Assert.Empty(Playing(manager));
            Assert.Equal(40, manager.AvailableRobotsAmount);
        }

        [Fact]
        public void EventPlayedBeforeTheFirstFrameIsNotDropped()
        {
            // Destroying any existing manager means Instance below builds a fresh one that has not
            // run a frame.
            if (AudioManager.HasInstance)
                Object.DestroyImmediate(AudioManager.Instance.gameObject);
            AudioManager manager = AudioManager.Instance;
            try
            {
                AudioManager.Play(MakeEvent(new AudioClip(), 0.05f, 0.5f));
                // A robot is taken even though the new manager has run no frames.
                Assert.Equal(39, manager.AvailableRobotsAmount);
            }
            finally
            {
                Object.DestroyImmediate(manager.gameObject);
            }
        }
    }
}

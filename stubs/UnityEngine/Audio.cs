// Stand-in for UnityEngine's AudioClip and AudioSource: play state is recorded, nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Seconds.</summary>
        public float length { get; private set; }

        /// <summary>Host entry, as in Unity: a clip of lengthSamples at frequency (no data).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;

        private bool _playing, _paused;
        private float _startedAt, _pausedAt;

        /// <summary>Playing, not paused, and (unless looping) within the clip's length of unscaled time.</summary>
        public bool isPlaying => _playing && !_paused && clip != null && (loop || Time.unscaledTime - _startedAt < clip.length);

        public void Play()
        {
            _playing = true;
            _paused = false;
            _startedAt = Time.unscaledTime;
        }

        public void Pause()
        {
            if (!_playing || _paused) return;
            _paused = true;
            _pausedAt = Time.unscaledTime;
        }

        public void UnPause()
        {
            if (!_paused) return;
            _paused = false;
            _startedAt += Time.unscaledTime - _pausedAt;
        }

        public void Stop() => _playing = _paused = false;

        /// <summary>Host entry: the clips played as one-shots, in order.</summary>
        public readonly List<AudioClip> oneShots = new List<AudioClip>();

        /// <summary>Recorded, not heard; the source's own clip and state are unchanged.</summary>
        public void PlayOneShot(AudioClip clip) => oneShots.Add(clip);

        /// <summary>A new object at the position plays the clip and goes once the clip's length has passed.</summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}

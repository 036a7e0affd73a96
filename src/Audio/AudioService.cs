/*
 * Plays a section's audio through three AudioSource components that InitializeAsync adds to this
 * game object: a looped source for music, a non-looped one for one-shot sounds and a looped one
 * for typing. ApplyConfig stores the config that the bank and typing methods read, so those
 * methods do nothing until it has been called. The methods that use a source need InitializeAsync
 * to have run first.
 */
using System.Collections.Generic;
using _Project.Code.Core.Services;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Gameplay.Audio
{
    /// <summary>
    /// Plays the current AudioConfig on three sources of its own: looped music, one-shot sounds,
    /// and the looped typing sound.
    /// </summary>
    public class AudioService : MonoBehaviourService<IAudioService>, IAudioService
    {
        private AudioSource _musicSource;
        private AudioSource _sfxSource;
        private AudioSource _typingSource;
        private AudioConfig _config;

        public override UniTask InitializeAsync()
        {
            _musicSource = CreateSource(true);
            _sfxSource = CreateSource(false);
            _typingSource = CreateSource(true);
            return UniTask.CompletedTask;
        }

        private AudioSource CreateSource(bool loop)
        {
            var source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.loop = loop;
            return source;
        }

        /// <summary>
        /// Restarts the music with the config's clip (or stops it when there is none) and switches
        /// to its banks and typing sound.
        /// </summary>
        public void ApplyConfig(AudioConfig config)
        {
            _config = config;
            // Stopping before the clip is swapped means a config with no Music leaves the music
            // silent instead of still playing the old clip.
            _musicSource.Stop();
            _musicSource.clip = config.Music;
            if (config.Music == null) return;

            _musicSource.Play();
            Debug.Log($"[AudioService] Music: {config.Music.name}");
        }

        public void PauseMusic()
        {
            _musicSource.Pause();
            Debug.Log("[AudioService] Music paused");
        }

        public void ResumeMusic()
        {
            _musicSource.UnPause();
            Debug.Log("[AudioService] Music resumed");
        }

        public void PlaySfx(AudioClip clip)
        {
            if (clip == null) return;

            _sfxSource.PlayOneShot(clip);
            Debug.Log($"[AudioService] Sfx: {clip.name}");
        }

        public void PlaySfxAtPosition(AudioClip clip, Vector3 position)
        {
            // PlayClipAtPoint plays through a temporary source at that position, not through
            // _sfxSource, so the sound is heard from the given point.
            AudioSource.PlayClipAtPoint(clip, position);
            Debug.Log($"[AudioService] Sfx: {clip.name} at {position}");
        }

        public void PlayPositiveSfx() => PlayFromBank(true);

        public void PlayNegativeSfx() => PlayFromBank(false);

        /// <summary>
        /// Plays a random clip from the current config's bank; nothing without a config.
        /// </summary>
        private void PlayFromBank(bool positive)
        {
            if (_config == null) return;

            List<AudioClip> bank = positive ? _config.PositiveSfx : _config.NegativeSfx;
            if (bank == null || bank.Count == 0) return;

            // The integer form of Random.Range leaves out its upper bound, so a bank of 3 clips
            // gives index 0, 1 or 2.
            PlaySfx(bank[Random.Range(0, bank.Count)]);
        }

        public void PlayTyping()
        {
            if (_config == null || _config.TypingSound == null) return;

            // The clip is set again on each start, so typing keeps the old clip after ApplyConfig
            // until the next PlayTyping.
            _typingSource.clip = _config.TypingSound;
            _typingSource.Play();
            Debug.Log("[AudioService] Typing started");
        }

        public void StopTyping()
        {
            // The check means the log line is written only when a sound was actually playing.
            if (!_typingSource.isPlaying) return;

            _typingSource.Stop();
            Debug.Log("[AudioService] Typing stopped");
        }
    }
}

/*
 * Defines what the game asks of its audio service. A config is applied first, and the service then
 * handles music pause and resume, a typing sound that starts and stops, and sound effects played
 * from a given clip, at a world position, or as a positive or negative cue.
 */
using UnityEngine;

namespace _Project.Code.Gameplay.Audio
{
    /// <summary>
    /// Music, typing sound and sound effects.
    /// </summary>
    public interface IAudioService
    {
        void ApplyConfig(AudioConfig config);
        void PauseMusic();
        void ResumeMusic();
        void PlayTyping();
        void StopTyping();
        void PlaySfx(AudioClip clip);
        void PlaySfxAtPosition(AudioClip clip, Vector3 position);
        void PlayPositiveSfx();
        void PlayNegativeSfx();
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace _Project.Code.Gameplay.Audio
{
    /// <summary>
    /// What the audio service plays for a section: its music, its positive and negative sound
    /// banks, and the dialogue typing sound.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioConfig", menuName = "Config/Audio/AudioConfig")]
    public class AudioConfig : ScriptableObject
    {
        [field: SerializeField, Tooltip("Looped while the section runs")]
        public AudioClip Music { get; private set; }

        [field: SerializeField] public List<AudioClip> PositiveSfx { get; private set; } = new List<AudioClip>();
        [field: SerializeField] public List<AudioClip> NegativeSfx { get; private set; } = new List<AudioClip>();

        [field: SerializeField, Tooltip("Looped while dialogue text is typed")]
        public AudioClip TypingSound { get; private set; }
    }
}

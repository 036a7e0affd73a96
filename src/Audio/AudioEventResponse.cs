using System;
using _Project.Code.Core.Events;
using UnityEngine;

namespace _Project.Code.Gameplay.Audio
{
    /// <summary>
    /// One designer entry binding a gameplay event type to a clip, played at the event's position
    /// when UsePosition is set.
    /// </summary>
    [Serializable]
    public class AudioEventResponse
    {
        [field: SerializeField] public GameplayEventType EventType { get; private set; }
        [field: SerializeField] public AudioClip Clip { get; private set; }
        [field: SerializeField] public bool UsePosition { get; private set; }
    }

    /// <summary>
    /// One designer entry binding a gameplay event type to a random clip from the current
    /// positive or negative bank.
    /// </summary>
    [Serializable]
    public class SfxBankResponse
    {
        [field: SerializeField] public GameplayEventType EventType { get; private set; }
        [field: SerializeField] public SfxType SfxType { get; private set; }
    }
}

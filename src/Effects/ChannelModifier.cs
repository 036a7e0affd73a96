/*
 * Serializable inspector data pairing a tempo channel with a multiplier that defaults to 1 and an
 * integer priority that defaults to 0.
 */
using System;
using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Effects
{
    [Serializable]
    public class ChannelModifier
    {
        [field: SerializeField] public TempoChannel Channel { get; private set; }
        [field: SerializeField] public float Multiplier { get; private set; } = 1.0f;
        [field: SerializeField] public int Priority { get; private set; } = 0;
    }
}

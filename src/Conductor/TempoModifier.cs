/*
 * A serializable multiplier entry for one tempo channel, with a priority, an optional source tag
 * and a duration in beats. The duration defaults to float.MaxValue, which marks the modifier as
 * permanent. Id and StartBeat are not serialized because the conductor stamps them when the
 * modifier is added.
 */
using System;

namespace _Project.Code.Gameplay.Conductor
{
    [Serializable]
    public class TempoModifier
    {
        public const float Permanent = float.MaxValue;

        [NonSerialized] public string Id;
        [NonSerialized] public float StartBeat;
        public int Priority;
        public string SourceId;

        public bool IsPermanent => DurationBeats >= Permanent; 
        
        public float Multiplier = 1f;
        public float DurationBeats = Permanent;

        public TempoModifier()
        {
        }

        public TempoModifier(float multiplier, float durationBeats = Permanent, int priority = 0,
            string sourceId = null)
        {
            Multiplier = multiplier;
            DurationBeats = durationBeats;
            Priority = priority;
            SourceId = sourceId;
        }
    }
}

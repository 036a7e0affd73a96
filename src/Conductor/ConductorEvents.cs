/*
 * Holds the conductor payloads for beats, downbeats, off-beat subdivisions and the swap from one
 * config to another. The beat events give their position as the beat within the measure and as a
 * running total of beats.
 */
namespace _Project.Code.Gameplay.Conductor
{
    public struct BeatEvent
    {
        public int BeatInMeasure;
        public int Measure;
        public int TotalBeats;
    }

    public struct DownbeatEvent
    {
        public int Measure;
        public int TotalBeats;
    }

    /// <summary>
    /// An off-beat subdivision of the given note value.
    /// </summary>
    public struct NoteValueEvent
    {
        public NoteValue NoteValue;
        public int SubdivisionIndex;
        /// <summary>
        /// This is a float, unlike the int totals of the beat events, because an off-beat
        /// subdivision falls between whole beats.
        /// </summary>
        public float TotalBeats;
    }

    public struct ConductorConfigChangedEvent
    {
        public ConductorConfig PreviousConfig;
        public ConductorConfig NewConfig;
    }
}

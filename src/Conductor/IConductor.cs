namespace _Project.Code.Gameplay.Conductor
{
    /// <summary>
    /// The musical clock: beat position, unit conversions and per-channel tempo modifiers.
    /// </summary>
    public interface IConductor
    {
        float CurrentBeat { get; }
        int CurrentMeasure { get; }
        float TotalBeats { get; }

        float BeatsToSeconds(float beats);
        float ToBeats(BarCount bars);
        float ToBeats(NoteValue note);
        float ToSeconds(BarCount bars);
        float ToSeconds(NoteValue note);

        float GetDeltaBeats(TempoChannel channel);
        string AddModifier(TempoChannel channel, TempoModifier modifier);
        void RemoveModifier(string modifierId);
    }
}

/*
 * Lists straight, triplet and dotted note lengths; GameScene uses Quarter and Half as durations.
 */
namespace _Project.Code.Gameplay.Conductor
{
    public enum NoteValue
    {
        Whole,
        Half,
        Quarter,
        Eighth,
        Sixteenth,
        TripletHalf,
        TripletQuarter,
        TripletEighth,
        DottedHalf,
        DottedQuarter,
        DottedEighth
    }
}

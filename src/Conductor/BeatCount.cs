namespace _Project.Code.Gameplay.Conductor
{
    /// <summary>
    /// A number of beats: the value is the count, and None (0) means no beats.
    /// </summary>
    public enum BeatCount
    {
        None = 0
    }
}

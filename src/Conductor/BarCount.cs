namespace _Project.Code.Gameplay.Conductor
{
    /// <summary>
    /// A number of bars: the value is the count, and None (0) means no bars.
    /// </summary>
    public enum BarCount
    {
        None = 0,
        One = 1,
        Two = 2
    }
}

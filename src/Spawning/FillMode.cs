namespace _Project.Code.Gameplay.Spawning
{
    /// <summary>
    /// Single places one object at the lane centre; Wall fills the lane's width.
    /// </summary>
    public enum FillMode
    {
        Single,
        Wall
    }
}

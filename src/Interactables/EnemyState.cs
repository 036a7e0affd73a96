namespace _Project.Code.Gameplay
{
    /// <summary>
    /// The two enemy kinds: AND hits One, XOR hits Zero.
    /// </summary>
    public enum EnemyState
    {
        Zero,
        One
    }
}

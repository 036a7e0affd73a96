namespace _Project.Code.Gameplay.Services.Input
{
    /// <summary>
    /// The held direction changed; null means released.
    /// </summary>
    public struct MoveHeldEvent
    {
        public MovementDirection? Direction;
    }

    public struct AttackAndEvent { }

    public struct AttackOrEvent { }

    public struct AttackXOREvent { }

    public struct AttackNegateEvent { }
}

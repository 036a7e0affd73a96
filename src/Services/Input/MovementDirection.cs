/*
 * Names a turning sense for movement: clockwise or counterclockwise.
 */
namespace _Project.Code.Gameplay.Services.Input
{
    public enum MovementDirection
    {
        Clockwise,
        CounterClockwise
    }
}

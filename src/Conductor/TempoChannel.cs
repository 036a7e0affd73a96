/*
 * Lists the channels a tempo modifier can target; the hurt effect halves the Spawning channel.
 */
namespace _Project.Code.Gameplay.Conductor
{
    public enum TempoChannel
    {
        Global,
        Player,
        Spawning
    }
}

using System;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// Runs a battle step by step and feeds the tube its pattern bars.
    /// </summary>
    public interface IBattleService
    {
        BattleStep CurrentStep { get; }
        bool IsActive { get; }

        event Action<int> OnTubeSidesChanged;
        event Action<Intermission> OnIntermissionStarted;
        event Action OnBattleEnded;

        void StartBattle(Battle battle);
        void RetryFromCheckpoint();
        void AdvanceStep();
        PatternBarInfo? GetNextBar();
        void NotifyBarSpawned();
    }
}

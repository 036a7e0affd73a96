using System;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// Keeps the one active tube and drives its lifecycle.
    /// </summary>
    public interface ITubeService
    {
        TubeRunner ActiveTube { get; }

        event Action<TubeRunner> OnTubeActivated;
        event Action OnTubeDeactivated;

        void ActivateTube(TubeRunner tube);
        void DeactivateTube();
        void PauseTube();
        void ResumeTube();
        void ClearTubeContent();
        void ResetTube();
    }
}

using UnityEngine;
using _Project.Code.Core.Services;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// Activates the assigned tube a couple seconds after scene load.
    /// Drop this on any GameObject in the GameScene alongside a TubeRunner reference.
    /// </summary>
    public class TubeStarter : MonoBehaviour
    {
        [SerializeField]
        private TubeRunner _tube;

        private void Start()
        {
            // Two-second delay before activation; the tube service must be registered by then or
            // Get fails.
            Invoke(nameof(Run), 2f);
        }

        private void Run()
        {
            var tubeService = ServiceLocator.Get<ITubeService>();
            tubeService.ActivateTube(_tube);
        }
    }
}

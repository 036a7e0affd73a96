using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using _Project.Code.Core.Services;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// MonoBehaviour service for managing tube activation and lifecycle.
    /// Ensures only one tube is active at a time and provides tube state management.
    /// </summary>
    public class TubeService : MonoBehaviourService<ITubeService>, ITubeService
    {
        private TubeRunner _activeTube;

        /// <summary>
        /// Gets the currently active tube, or null if no tube is active.
        /// </summary>
        public TubeRunner ActiveTube => _activeTube;

        /// <summary>
        /// Event fired when a tube is activated.
        /// </summary>
        public event Action<TubeRunner> OnTubeActivated;

        /// <summary>
        /// Event fired when a tube is deactivated.
        /// </summary>
        public event Action OnTubeDeactivated;

        /// <summary>
        /// Initialize the tube service.
        /// </summary>
        public override UniTask InitializeAsync()
        {
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Activates the specified tube, deactivating any previously active tube.
        /// </summary>
        public void ActivateTube(TubeRunner tube)
        {
            // A null tube is logged and ignored, leaving any current tube running.
            if (tube == null)
            {
                Debug.LogError("[TubeService] ActivateTube called with null tube!");
                return;
            }

            // Already active, nothing to do
            if (_activeTube == tube)
            {
                return;
            }

            // Deactivate current tube
            if (_activeTube != null)
            {
                _activeTube.Deactivate();
            }

            _activeTube = tube;
            _activeTube.Activate();
            
            OnTubeActivated?.Invoke(_activeTube);
        }

        /// <summary>
        /// Deactivates the currently active tube.
        /// </summary>
        public void DeactivateTube()
        {
            if (_activeTube == null)
            {
                return;
            }

            _activeTube.Deactivate();
            _activeTube = null;
            
            OnTubeDeactivated?.Invoke();
        }

        public void PauseTube()
        {
            if (_activeTube == null)
            {
                Debug.LogError("[TubeService] PauseTube called but no active tube!");
                return;
            }
            _activeTube.Pause();
        }

        public void ResumeTube()
        {
            if (_activeTube == null)
            {
                Debug.LogError("[TubeService] ResumeTube called but no active tube!");
                return;
            }
            _activeTube.Resume();
        }

        public void ClearTubeContent()
        {
            if (_activeTube == null)
            {
                Debug.LogError("[TubeService] ClearTubeContent called but no active tube!");
                return;
            }
            _activeTube.ClearContent();
        }

        public void ResetTube()
        {
            if (_activeTube == null)
            {
                Debug.LogError("[TubeService] ResetTube called but no active tube!");
                return;
            }
            _activeTube.Reset();
        }

        /// <summary>
        /// Cleanup when service is disposed.
        /// </summary>
        public override void Dispose()
        {
            // Deactivates first, so the tube's segments go back to their pools before the service
            // is torn down.
            DeactivateTube();
            base.Dispose();
        }
    }
}

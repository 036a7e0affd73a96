/*
 * Waits from Start until the run service is registered in the service locator and reports itself
 * initialized. It then marks itself ready and, if auto-start is on, starts a run with the assigned
 * config. StartRun can also be called from outside, but it does nothing before readiness or
 * without a config.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using _Project.Code.Core.Services;

namespace _Project.Code.Gameplay.Sections
{
    /// <summary>
    /// Place in SegmentTest scene to auto-start a run
    /// </summary>
    public class RunStarter : MonoBehaviour
    {
        [SerializeField]
        private RunConfig _runConfig; // Inspector에서 할당

        [SerializeField]
        private bool _autoStart = true;

        /// <summary>
        /// Set only when the service wait completes; StartRun refuses to run until then.
        /// </summary>
        private bool _isReady;
        
        public RunConfig RunConfig => _runConfig;

        private void Start()
        {
            WaitForServices().Forget();
        }

        private async UniTaskVoid WaitForServices()
        {
            Debug.Log("[RunStarter] Waiting for RunService...");

            // Re-checked each frame with no timeout, so if the service never appears, no run
            // starts.
            await UniTask.WaitUntil(() =>
                ServiceLocator.TryGet<IRunService>(out var runService) && runService.IsInitialized
            );

            Debug.Log("[RunStarter] RunService ready");
            _isReady = true;

            if (_autoStart)
            {
                StartRun();
            }
        }

        public void StartRun()
        {
            if (!_isReady)
            {
                Debug.LogWarning("[RunStarter] Not ready yet");
                return;
            }

            if (_runConfig == null)
            {
                Debug.LogError("[RunStarter] No RunConfig assigned");
                return;
            }

            Debug.Log($"[RunStarter] Starting run: {_runConfig.name}");

            ServiceLocator.Get<IRunService>().StartRun(_runConfig);
        }
    }
}

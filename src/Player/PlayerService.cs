/*
 * Owns a single player instance for the active tube. InitializeAsync waits for the tube service
 * and subscribes to its activation events. Activation instantiates the prefab at lane 0, and
 * deactivation or Dispose destroys it. The spawned PlayerController subscribes only after its own
 * Start, so for the tube that spawned it, it reads the service's ActiveTube instead of receiving
 * this event.
 */
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Tube;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Gameplay.Player
{
    public class PlayerService : MonoBehaviourService<IPlayerService>, IPlayerService
    {
        [SerializeField] private PlayerController _playerPrefab;

        private PlayerController _player;
        private ITubeService _tubeService;

        public PlayerController Player => _player;
        public bool HasPlayer => _player != null;

        public override async UniTask InitializeAsync()
        {
            await UniTask.WaitUntil(() => ServiceLocator.TryGet<ITubeService>(out _));

            _tubeService = ServiceLocator.Get<ITubeService>();
            _tubeService.OnTubeActivated += OnTubeActivated;
            _tubeService.OnTubeDeactivated += OnTubeDeactivated;
        }

        public override void Dispose()
        {
            // Unsubscribing first stops a late tube event from spawning a player after disposal.
            if (_tubeService != null)
            {
                _tubeService.OnTubeActivated -= OnTubeActivated;
                _tubeService.OnTubeDeactivated -= OnTubeDeactivated;
            }

            DespawnPlayer();
            base.Dispose();
        }

        private void OnTubeActivated(TubeRunner tube)
        {
            SpawnPlayer(tube);
        }

        private void OnTubeDeactivated()
        {
            DespawnPlayer();
        }

        private void SpawnPlayer(TubeRunner tube)
        {
            // Repeated activations without a deactivation keep the existing instance.
            if (_player != null)
                return;

            // The spawn pose is only a starting point. The controller repositions the player to
            // its own depth once it is bound to the tube.
            var spawnPosition = tube.GetLanePosition(0, 0f);
            var spawnRotation = tube.GetLaneRotation(0);

            _player = Instantiate(_playerPrefab, spawnPosition, spawnRotation);
        }

        private void DespawnPlayer()
        {
            if (_player == null)
                return;

            Destroy(_player.gameObject);
            // The reference is cleared at once, so HasPlayer reports false and SpawnPlayer can
            // create a new instance even before Unity finishes the destroy.
            _player = null;
        }
    }
}

/*
 * Maps each game state type to a screen prefab and creates screens lazily. The first ShowScreen
 * for a state instantiates its prefab under this object and caches it, and later calls only
 * reactivate the cached instance. Hiding deactivates a screen instead of destroying it, so it
 * keeps its components for GetScreen. InitializeAsync builds both dictionaries and must finish
 * before any other method, because each of them reads these dictionaries.
 */
using System.Collections.Generic;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.State;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace _Project.Code.Gameplay.UI
{
    public class UIService : MonoBehaviourService<IUIService>, IUIService
    {
        [Header("Screen Prefabs")]
        [SerializeField] private GameObject _mainMenuScreenPrefab;
        [SerializeField] private GameObject _pauseScreenPrefab;
        [SerializeField] private GameObject _deathScreenPrefab;
        [SerializeField] private GameObject _resultsScreenPrefab;
        [SerializeField] private GameObject _endGameScreenPrefab;
        [SerializeField] private GameObject _dialogueScreenPrefab;
        [SerializeField] private GameObject _intermissionScreenPrefab;
        [SerializeField] private GameObject _cutsceneScreenPrefab;
        [SerializeField] private GameObject _hudScreenPrefab;

        /// <summary>
        /// Built in InitializeAsync from the serialized fields. An unassigned field still gets a
        /// key, with a null value.
        /// </summary>
        private Dictionary<GameStateType, GameObject> _prefabs;
        /// <summary>
        /// Holds only the screens that ShowScreen has instantiated.
        /// </summary>
        private Dictionary<GameStateType, GameObject> _instances;

        public override UniTask InitializeAsync()
        {
            BuildPrefabDictionary();

            _instances = new Dictionary<GameStateType, GameObject>();

            return UniTask.CompletedTask;
        }

        public override void Dispose()
        {
            // Every cached screen is deactivated before the base class disposes, and no instance
            // is destroyed here.
            HideAllScreens();
            base.Dispose();
        }

        private void BuildPrefabDictionary()
        {
            // The Battle state has no dedicated screen and maps to the HUD prefab.
            _prefabs = new Dictionary<GameStateType, GameObject>
            {
                { GameStateType.MainMenu, _mainMenuScreenPrefab },
                { GameStateType.Pause, _pauseScreenPrefab },
                { GameStateType.Death, _deathScreenPrefab },
                { GameStateType.Results, _resultsScreenPrefab },
                { GameStateType.EndGame, _endGameScreenPrefab },
                { GameStateType.Dialogue, _dialogueScreenPrefab },
                { GameStateType.Intermission, _intermissionScreenPrefab },
                { GameStateType.Cutscene, _cutsceneScreenPrefab },
                { GameStateType.Battle, _hudScreenPrefab }
            };
        }

        public void ShowScreen(GameStateType stateType)
        {
            // A cached instance that Unity has destroyed compares equal to null, so it is skipped
            // and a new instance replaces its entry.
            if (_instances.TryGetValue(stateType, out var existing) && existing != null)
            {
                existing.SetActive(true);
                return;
            }

            // A state with no key or an unassigned prefab shows nothing.
            if (!_prefabs.TryGetValue(stateType, out var prefab) || prefab == null)
            {
                return;
            }

            var instance = Instantiate(prefab, transform);
            instance.SetActive(true);
            _instances[stateType] = instance;
        }

        public void HideScreen(GameStateType stateType)
        {
            // Hiding a state that was never shown does nothing.
            if (!_instances.TryGetValue(stateType, out var instance))
            {
                return;
            }

            if (instance != null)
            {
                instance.SetActive(false);
            }
        }

        public void HideAllScreens()
        {
            foreach (var kvp in _instances)
            {
                if (kvp.Value != null)
                {
                    kvp.Value.SetActive(false);
                }
            }
        }

        public T GetScreen<T>(GameStateType stateType) where T : MonoBehaviour
        {
            // Returns null when the screen was never shown, was destroyed, or has no T component.
            // The screen is never created here.
            if (!_instances.TryGetValue(stateType, out var instance))
            {
                return null;
            }

            return instance == null ? null : instance.GetComponent<T>();
        }
    }
}

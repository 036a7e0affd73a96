using System.Collections.Generic;
using System.Linq;
using _Project.Code.Gameplay.Battle.Conditions;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.State;
using _Project.Code.Gameplay.Tube;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    [CreateAssetMenu(fileName = "Battle", menuName = "Config/Battle/Battle")]
    public class Battle : GameSection
    {
    [Header("Tube Configuration")]
    [SerializeField] private TubeRunner _tubePrefab;
    [SerializeField] private TubeConfig _tubeConfig;
    [SerializeField] private TubeVisualConfig _visualConfig;

    [Header("Checkpoint")]
    [SerializeField] private bool _isCheckpoint;

    public override GameStateType StateType => GameStateType.Battle;
        /// <summary>
        /// Steps run in list order and mix phases with intermissions; index them through GetStep or
        /// GetPhase.
        /// </summary>
        public IReadOnlyList<BattleStep> Steps => _steps;
        public bool IsCheckpoint => _isCheckpoint;

        [Header("Battle Steps (Phases and Intermissions)")] [SerializeField]
        private List<BattleStep> _steps = new();
        

        public TubeRunner TubePrefab => _tubePrefab;
        public TubeConfig TubeConfig => _tubeConfig;
        public TubeVisualConfig VisualConfig => _visualConfig;

        [Header("Audio")]
        [SerializeField] private float _bpm = 120f;
        public float BPM => _bpm;

        public int StepCount => _steps.Count;

        public BattleStep GetStep(int index)
        {
            // Out-of-range indices return null instead of throwing, so callers can use null to
            // mark the end of the battle.
            if (index < 0 || index >= _steps.Count)
                return null;

            return _steps[index];
        }

        /// <summary>
        /// Gets the step at the given index as a phase.
        /// Returns null if index is out of range or points to an intermission.
        /// </summary>
        public BattlePhase GetPhase(int index)
        {
            return GetStep(index) as BattlePhase;
        }

        /// <summary>
        /// Returns only phase steps (no intermissions).
        /// </summary>
        public IEnumerable<BattlePhase> Phases => _steps.OfType<BattlePhase>();

        /// <summary>
        /// Count of phase-only steps (excludes intermissions).
        /// </summary>
        public int PhaseCount => _steps.Count(s => !s.IsIntermission);
    }
}

/*
 * Runs a battle as an ordered list of steps, each a phase or an intermission, and hands out
 * pattern bars one at a time. StartBattle, after an optional typed tips screen, applies the
 * battle's audio and palette and processes the first step, which swaps the step effect, clears any
 * boss and raises the intermission or phase event. In a phase, GetNextBar refreshes the shared
 * BattleContext, may end the phase, and picks segments by weight under cooldowns, play limits and
 * conditions. NotifyBarSpawned steps through each pattern's bars.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using _Project.Code.Core.Events;
using _Project.Code.Core.Services;
using _Project.Code.Core.Utilities;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Conductor;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.Spawning;
using _Project.Code.Gameplay.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.Battle
{
    public class BattleService : MonoBehaviourService<IBattleService>, IBattleService
    {
        [Header("Tips")]
        [SerializeField] private TipsConfig _tipsConfig;

        private IConductor _conductor;
        private IEventBus _eventBus;
        private IPlayerService _playerService;
        private IEffectsService _effectsService;
        /// <summary>
        /// Filled only when a boss is defeated; SpawnBoss and RetryFromCheckpoint look the tube
        /// service up on their own.
        /// </summary>
        private _Project.Code.Gameplay.Tube.ITubeService _tubeService;
        private Audio.IAudioService _audioService;
        private IColorService _colorService;
        private PlayerHealth _playerHealth;
        /// <summary>
        /// Id returned by the effects service for the current step's effect; null or empty means
        /// none is applied.
        /// </summary>
        private string _activeStepEffectId;

        // Tips UI
        private GameObject _tipsUIObject;
        private UIDocument _tipsUIDocument;
        private Label _tipsLabel;
        private Button _continueButton;
        private Coroutine _typingCoroutine;
        private bool _isTyping;
        private string _fullTipText;
        private bool _waitingForContinue;

        /// <summary>
        /// _currentStepIndex counts intermissions as well as phases; CurrentPhase is null while an
        /// intermission runs.
        /// </summary>
        private Battle _currentBattle;
        private int _currentStepIndex;
        private int _lastCheckpointIndex;
        private BattleContext _context;

        /// <summary>
        /// Starts at 0 and is not cleared between phases, so OnTubeSidesChanged fires only when a
        /// new pattern's side count differs from the last one.
        /// </summary>
        private int _lastSideCount;

        /// <summary>
        /// _currentBar counts bars of this pattern already spawned; null means the next GetNextBar
        /// call selects a new segment.
        /// </summary>
        private SegmentConfig _activePattern;
        private int _currentBar;
        private int _patternLaneOffset;
        /// <summary>
        /// Coin exit mask of the last finished pattern after its rotation; 0 means no pattern has
        /// finished since the last reset.
        /// </summary>
        private int _lastPatternCoinExits;

        /// <summary>
        /// Bars left before a segment may be chosen again; entries are removed once they reach 0 or
        /// below.
        /// </summary>
        private readonly Dictionary<BattleSegment, int> _cooldowns = new();
        /// <summary>
        /// Times each segment was chosen in the current step; cleared whenever the step changes or
        /// a retry starts.
        /// </summary>
        private readonly Dictionary<BattleSegment, int> _playCounts = new();

        private BossController _currentBoss;
        private GameObject _currentBossObject;

        public Battle CurrentBattle => _currentBattle;
        public BattleStep CurrentStep => _currentBattle?.GetStep(_currentStepIndex);
        public int CurrentStepIndex => _currentStepIndex;
        public int LastCheckpointIndex => _lastCheckpointIndex;

        public BattlePhase CurrentPhase => CurrentStep as BattlePhase;
        public int CurrentPhaseIndex => _currentStepIndex;

        public bool IsActive { get; private set; }

        public event System.Action<int> OnTubeSidesChanged;
        public event System.Action<BattlePhase> OnPhaseChanged;
        public event System.Action<Intermission> OnIntermissionStarted;
        public event System.Action OnBattleEnded;

        public override async UniTask InitializeAsync()
        {
            // Only the conductor is awaited; the other services are optional, may stay null, and
            // every later use checks for that.
            await UniTask.WaitUntil(() => ServiceLocator.TryGet<IConductor>(out _));

            _conductor = ServiceLocator.Get<IConductor>();
            ServiceLocator.TryGet(out _playerService);
            ServiceLocator.TryGet(out _effectsService);
            ServiceLocator.TryGet(out _audioService);
            ServiceLocator.TryGet(out _colorService);
            ServiceLocator.TryGet(out _eventBus);

            // Without an event bus no BossDefeatedEvent arrives, so boss phases then end only by
            // their end condition or by exhausting segments.
            _eventBus?.Subscribe<BossDefeatedEvent>(this, OnBossDefeated);

            _context = new BattleContext();
        }

        private void OnBossDefeated(BossDefeatedEvent evt)
        {
            Debug.Log("[BattleService] BossDefeatedEvent received!");
            // Ignored unless the current step is a phase with a boss; the tube is cleared before
            // the boss is destroyed and the step advances.
            if (CurrentPhase?.Boss != null)
            {
                if (ServiceLocator.TryGet(out _tubeService))
                {
                    _tubeService.ClearTubeContent();
                }
                CleanupBoss();
                AdvanceStep();
            }
        }

        public void StartBattle(Battle battle)
        {
            if (!battle || battle.StepCount == 0)
            {
                return;
            }

            _currentBattle = battle;
            _currentStepIndex = 0;
            // -1 marks no checkpoint yet, which RetryFromCheckpoint treats as step 0;
            // UpdateCheckpoint below sets 0 if the first step is itself a checkpoint.
            _lastCheckpointIndex = battle.IsCheckpoint ? 0 : -1;

            ResetSegmentTracking();
            _context.PatternsSpawnedInPhase = 0;
            UpdateContext();
            UpdateCheckpoint();

            // Show tips if configured
            if (_tipsConfig != null && _tipsConfig.Tips.Count > 0)
            {
                ShowBattleTips();
            }
            else
            {
                BeginBattle();
            }
        }

        private void BeginBattle()
        {
            IsActive = true;

            // Apply battle-level audio/palette overrides
            if (_currentBattle.Audio != null)
            {
                _audioService?.ApplyConfig(_currentBattle.Audio);
            }
            if (_currentBattle.Palette != null)
            {
                _colorService?.SetPalette(_currentBattle.Palette);
            }

            ProcessCurrentStep();
        }

        private void ShowBattleTips()
        {
            // Guards OnContinueClicked so BeginBattle runs once per tips screen; StopBattle clears
            // it.
            _waitingForContinue = true;
            CreateTipsUI();

            _fullTipText = _tipsConfig.GetRandomTip();
            _tipsLabel.text = "";

            _typingCoroutine = StartCoroutine(TypeTipText());
        }

        private void CreateTipsUI()
        {
            _tipsUIObject = new GameObject("BattleTipsUI");
            _tipsUIDocument = _tipsUIObject.AddComponent<UIDocument>();

            // Copies panel settings from a UIDocument found in the scene when one has them.
            var existingUIDoc = FindAnyObjectByType<UIDocument>();
            if (existingUIDoc != null && existingUIDoc.panelSettings != null)
            {
                _tipsUIDocument.panelSettings = existingUIDoc.panelSettings;
            }

            var root = new VisualElement();
            root.style.flexGrow = 1;
            root.style.backgroundColor = new Color(0, 0, 0, 0.85f);
            root.style.justifyContent = Justify.Center;
            root.style.alignItems = Align.Center;
            root.style.paddingLeft = 100;
            root.style.paddingRight = 100;

            _tipsLabel = new Label();
            _tipsLabel.style.color = Color.white;
            _tipsLabel.style.fontSize = 32;
            _tipsLabel.style.whiteSpace = WhiteSpace.Normal;
            _tipsLabel.style.unityTextAlign = TextAnchor.MiddleCenter;
            _tipsLabel.style.marginBottom = 40;
            root.Add(_tipsLabel);

            _continueButton = new Button(OnContinueClicked);
            _continueButton.text = "Continue";
            _continueButton.style.fontSize = 24;
            _continueButton.style.paddingTop = 10;
            _continueButton.style.paddingBottom = 10;
            _continueButton.style.paddingLeft = 30;
            _continueButton.style.paddingRight = 30;
            // Hidden until the text finishes typing or the player clicks to skip it.
            _continueButton.style.display = DisplayStyle.None;
            root.Add(_continueButton);

            _tipsUIDocument.rootVisualElement.Add(root);

            root.RegisterCallback<ClickEvent>(OnTipsScreenClicked);
        }

        private System.Collections.IEnumerator TypeTipText()
        {
            _isTyping = true;
            // At 30 characters per second each character waits about 0.033 s; realtime waits keep
            // typing going when the time scale is 0.
            float delay = 1f / (_tipsConfig?.CharactersPerSecond ?? 30f);

            for (int i = 0; i < _fullTipText.Length; i++)
            {
                _tipsLabel.text = _fullTipText.Substring(0, i + 1);
                yield return new WaitForSecondsRealtime(delay);
            }

            _isTyping = false;
            _continueButton.style.display = DisplayStyle.Flex;
        }

        private void OnTipsScreenClicked(ClickEvent evt)
        {
            // A click while typing shows the whole tip at once; clicks after that do nothing, so
            // only the Continue button moves on.
            if (_isTyping)
            {
                if (_typingCoroutine != null)
                    StopCoroutine(_typingCoroutine);

                _tipsLabel.text = _fullTipText;
                _isTyping = false;
                _continueButton.style.display = DisplayStyle.Flex;
            }
        }

        private void OnContinueClicked()
        {
            if (!_waitingForContinue) return;

            _waitingForContinue = false;
            HideTipsUI();
            BeginBattle();
        }

        private void HideTipsUI()
        {
            // Stops typing before the UI is destroyed, so the coroutine does not write to a label
            // that is gone.
            if (_typingCoroutine != null)
                StopCoroutine(_typingCoroutine);

            if (_tipsUIObject != null)
            {
                Destroy(_tipsUIObject);
                _tipsUIObject = null;
                _tipsUIDocument = null;
                _tipsLabel = null;
                _continueButton = null;
            }
        }

        public void StopBattle()
        {
            // Order matters: the step effect and boss are removed and the tips UI closed before
            // state is cleared, so nothing is left in the scene.
            RemoveActiveStepEffect();
            CleanupBoss();
            HideTipsUI();
            IsActive = false;
            _waitingForContinue = false;
            _currentBattle = null;
            _currentStepIndex = 0;
            _lastCheckpointIndex = 0;
            _activePattern = null;
            _currentBar = 0;
        }

        public void RetryFromCheckpoint()
        {
            if (!_currentBattle)
            {
                Debug.LogError("[BattleService] RetryFromCheckpoint called but no current battle!");
                return;
            }

            // A retry from step 0 skips intermissions at the start, because the loop below moves
            // forward to the first phase.
            _currentStepIndex = _lastCheckpointIndex >= 0 ? _lastCheckpointIndex : 0;

            // Skip forward to the first phase
            while (_currentStepIndex < _currentBattle.StepCount)
            {
                var step = _currentBattle.GetStep(_currentStepIndex);
                if (step is BattlePhase)
                    break;
                _currentStepIndex++;
            }

            ResetSegmentTracking();
            _context.PatternsSpawnedInPhase = 0;
            UpdateContext();

            // Reset the tube while inactive
            IsActive = false;
            ServiceLocator.Get<_Project.Code.Gameplay.Tube.ITubeService>().ResetTube();

            // Re-activate after tube reset
            IsActive = true;
            // The checkpoint is not recomputed here, so repeated retries return to the same step.
            ProcessCurrentStep();
        }

        public void AdvanceStep()
        {
            _currentStepIndex++;

            // Past the last step the battle ends: IsActive turns false and OnBattleEnded is raised
            // once; nothing else is cleaned up here.
            if (_currentStepIndex >= _currentBattle.StepCount)
            {
                IsActive = false;
                OnBattleEnded?.Invoke();
                return;
            }

            ResetSegmentTracking();
            _context.PatternsSpawnedInPhase = 0;

            UpdateCheckpoint();
            ProcessCurrentStep();
        }

        private void UpdateCheckpoint()
        {
            var step = CurrentStep;
            if (step != null && step.IsCheckpoint)
            {
                _lastCheckpointIndex = _currentStepIndex;
            }
        }

        private void ProcessCurrentStep()
        {
            var step = CurrentStep;
            if (step == null)
            {
                return;
            }

            // Each step replaces the previous step effect and boss, even when it has none, so
            // neither carries over into the next step.
            ApplyStepEffect(step);
            CleanupBoss();
            _context.BossDefeated = false;  // Reset boss defeat flag

            if (step.IsIntermission)
            {
                var intermission = step as Intermission;
                OnIntermissionStarted?.Invoke(intermission);
            }
            else
            {
                var phase = step as BattlePhase;

                // Spawn boss if configured
                if (phase.Boss != null)
                {
                    SpawnBoss(phase.Boss);
                }

                OnPhaseChanged?.Invoke(phase);
            }
        }

        private void SpawnBoss(BossConfig bossConfig)
        {
            if (bossConfig.BossPrefab == null)
            {
                Debug.LogWarning("BossConfig has no BossPrefab assigned");
                return;
            }

            _currentBossObject = Instantiate(bossConfig.BossPrefab);
            _currentBoss = _currentBossObject.GetComponent<BossController>();

            // Get tube radius for health display sizing
            float tubeRadius = 5f;
            if (ServiceLocator.TryGet<_Project.Code.Gameplay.Tube.ITubeService>(out var tubeService) && tubeService.ActiveTube != null)
            {
                var tubeCenterZ = tubeService.ActiveTube.Config.SpawnDistance;
                _currentBossObject.transform.position = new Vector3(0f, 0f, tubeCenterZ);
                tubeRadius = tubeService.ActiveTube.Config.Radius;
            }

            // A prefab without BossController is still instantiated and later destroyed by
            // CleanupBoss, but it is never initialised.
            if (_currentBoss != null)
            {
                _currentBoss.Initialize(bossConfig, tubeRadius);
            }
        }


        private void CleanupBoss()
        {
            _currentBoss = null;
            if (_currentBossObject != null)
            {
                Destroy(_currentBossObject);
                _currentBossObject = null;
            }
        }

        public PatternBarInfo? GetNextBar()
        {
            // Returns null during intermissions, after a battle ends, and while tips are showing,
            // since IsActive is only set by BeginBattle.
            if (!IsActive || CurrentPhase == null)
            {
                return null;
            }

            UpdateContext();
            // CheckPhaseEnd may call AdvanceStep; if that ends the battle IsActive turns false,
            // and if it moves to an intermission SelectSegment finds no phase and null is
            // returned.
            CheckPhaseEnd();

            if (!IsActive)
            {
                return null;
            }

            // _currentBar only advances in NotifyBarSpawned, so repeated calls without it return
            // the same bar of the same pattern.
            if (_activePattern == null || _currentBar >= _activePattern.DurationInBars)
            {
                var segment = SelectSegment();
                if (segment?.Pattern == null)
                {
                    return null;
                }

                _activePattern = segment.Pattern;
                _currentBar = 0;

                if (_activePattern.AllowRotation)
                {
                    var newCoinEntries = _activePattern.GetCoinEntryLanes();
                    // The offset rotates the new pattern's lanes so its coin path can line up with
                    // where the previous pattern's coins left.
                    _patternLaneOffset = CalculateCoinPathRotation(_lastPatternCoinExits, newCoinEntries, _activePattern.Sides);
                }
                else
                {
                    _patternLaneOffset = 0;
                }

                if (_activePattern.Sides != _lastSideCount)
                {
                    _lastSideCount = _activePattern.Sides;
                    OnTubeSidesChanged?.Invoke(_lastSideCount);
                }
            }

            return new PatternBarInfo(_activePattern, _currentBar, _patternLaneOffset);
        }

        public void NotifyBarSpawned()
        {
            if (_activePattern == null)
            {
                return;
            }

            _currentBar++;

            if (_currentBar >= _activePattern.DurationInBars)
            {
                var exitLanes = _activePattern.GetCoinExitLanes();
                // Exits are rotated by the same offset as the pattern, so the next pattern's
                // rotation is matched against actual lane positions.
                _lastPatternCoinExits = MathUtils.RotateBitmask(exitLanes, _patternLaneOffset, _activePattern.Sides);

                // Cooldowns tick by the whole pattern length only when it finishes, not per bar.
                TickCooldowns(_activePattern.DurationInBars);

                _context.LastPattern = _activePattern;
                _context.PatternsSpawnedInPhase++;

                _activePattern = null;
            }
        }

        private void UpdateContext()
        {
            if (_conductor != null)
            {
                _context.CurrentBar = _conductor.CurrentMeasure;
                _context.CurrentBeat = (int)_conductor.CurrentBeat;
            }

            if (_playerHealth == null)
            {
                if (_playerService?.HasPlayer ?? false)
                {
                    // The health component is cached once found; until a player exists
                    // PlayerHealthPercent keeps its old value.
                    _playerHealth = _playerService.Player.GetComponent<PlayerHealth>();
                }
            }

            if (_playerHealth != null && _playerHealth.MaxHealth > 0)
            {
                // Integer health is cast first so 3 of 4 gives 0.75 rather than 0; the MaxHealth
                // check avoids dividing by zero.
                _context.PlayerHealthPercent = (float)_playerHealth.CurrentHealth / _playerHealth.MaxHealth;
            }
        }

        private void CheckPhaseEnd()
        {
            var phase = CurrentPhase;
            if (phase == null)
            {
                return;
            }

            // Check explicit end condition first
            if (phase.EndCondition != null && phase.EndCondition.Evaluate(_context))
            {
                AdvanceStep();
                return;
            }

            // Check if all segments are exhausted (played MaxPlays times)
            if (_activePattern == null && AreAllSegmentsExhausted(phase))
            {
                Debug.Log("[BattleService] All segments exhausted, advancing to next step");
                AdvanceStep();
            }
        }

        /// <summary>
        /// Returns true if all valid segments have reached their MaxPlays limit.
        /// Segments with a negative MaxPlays are considered "repeatable" and will prevent completion.
        /// </summary>
        private bool AreAllSegmentsExhausted(BattlePhase phase)
        {
            foreach (var segment in phase.Segments)
            {
                if (!segment.IsValid)
                    continue;

                // Infinite repeats (-1) means this phase should continue until EndCondition
                if (segment.MaxPlays < 0)
                    return false;

                // Check if this segment has remaining plays
                _playCounts.TryGetValue(segment, out var count);
                // A MaxPlays of 0 counts as exhausted from the start, since a count of 0 is not
                // below it.
                if (count < segment.MaxPlays)
                    return false;
            }

            // All finite-play segments have been exhausted
            return true;
        }

        private BattleSegment SelectSegment()
        {
            var phase = CurrentPhase;
            if (phase == null)
            {
                return null;
            }

            // Build eligible set with total weight
            var eligible = new List<BattleSegment>();
            float totalWeight = 0f;

            foreach (var segment in phase.Segments)
            {
                if (IsSegmentEligible(segment))
                {
                    eligible.Add(segment);
                    totalWeight += segment.Weight;
                }
            }

            if (eligible.Count == 0)
            {
                // The bar passes empty, so it still counts toward the cooldowns; else a phase
                // whose segments all wait would never spawn again.
                TickCooldowns(1);
                return null;
            }

            // Weighted random selection
            float roll = Random.Range(0f, totalWeight);
            float accumulated = 0f;

            foreach (var segment in eligible)
            {
                accumulated += segment.Weight;
                if (roll <= accumulated)
                {
                    ApplySegmentSelection(segment);
                    return segment;
                }
            }

            // Fallback
            var fallback = eligible[eligible.Count - 1];
            ApplySegmentSelection(fallback);
            return fallback;
        }

        private bool IsSegmentEligible(BattleSegment segment)
        {
            if (!segment.IsValid)
            {
                return false;
            }

            // Check cooldown
            if (_cooldowns.TryGetValue(segment, out int cooldown) && cooldown > 0)
            {
                return false;
            }

            // Check max plays
            if (segment.MaxPlays >= 0)
            {
                _playCounts.TryGetValue(segment, out int plays);
                // A negative MaxPlays skips this check and allows unlimited plays.
                if (plays >= segment.MaxPlays)
                {
                    return false;
                }
            }

            // Check condition
            if (segment.Condition != null && !segment.Condition.Evaluate(_context))
            {
                return false;
            }

            return true;
        }

        private void ApplySegmentSelection(BattleSegment segment)
        {
            // Set cooldown
            if (segment.CooldownBars > 0)
            {
                // The cooldown starts when the segment is selected, but it only decreases once a
                // pattern finishes or a bar passes empty, so the segment's own length also uses
                // up its cooldown.
                _cooldowns[segment] = segment.CooldownBars;
            }

            // Increment play count
            if (!_playCounts.ContainsKey(segment))
            {
                _playCounts[segment] = 0;
            }
            _playCounts[segment]++;
        }

        private void TickCooldowns(int bars)
        {
            var toRemove = new List<BattleSegment>();

            // Iterates a copy because entries are written during the loop; removals wait for the
            // second loop.
            foreach (var kvp in new List<KeyValuePair<BattleSegment, int>>(_cooldowns))
            {
                int remaining = kvp.Value - bars;
                if (remaining <= 0)
                {
                    toRemove.Add(kvp.Key);
                }
                else
                {
                    _cooldowns[kvp.Key] = remaining;
                }
            }

            foreach (var segment in toRemove)
            {
                _cooldowns.Remove(segment);
            }
        }

        private void ResetSegmentTracking()
        {
            _cooldowns.Clear();
            _playCounts.Clear();
            _activePattern = null;
            _currentBar = 0;
            _lastPatternCoinExits = 0;
        }

        private int CalculateCoinPathRotation(int prevCoinExits, int newCoinEntries, int sides)
        {
            if (prevCoinExits == 0 || newCoinEntries == 0)
            {
                // With no previous exits or no entry lanes any rotation works, so one of 0 to
                // sides - 1 is picked at random.
                return Random.Range(0, sides);
            }

            var validRotations = new List<int>();

            for (var rotation = 0; rotation < sides; rotation++)
            {
                var rotatedEntries = MathUtils.RotateBitmask(newCoinEntries, rotation, sides);
                // Keeps a rotation when at least one rotated entry lane is also a previous exit
                // lane.
                if ((prevCoinExits & rotatedEntries) != 0)
                {
                    validRotations.Add(rotation);
                }
            }

            if (validRotations.Count > 0)
            {
                return validRotations[Random.Range(0, validRotations.Count)];
            }

            // No rotation links the two coin paths, so a random one is used.
            return Random.Range(0, sides);
        }

        private void ApplyStepEffect(BattleStep step)
        {
            RemoveActiveStepEffect();

            if (step.StepEffect != null && _effectsService != null)
            {
                _activeStepEffectId = _effectsService.ApplyEffect(step.StepEffect);
            }
        }

        private void RemoveActiveStepEffect()
        {
            if (!string.IsNullOrEmpty(_activeStepEffectId) && _effectsService != null)
            {
                _effectsService.RemoveEffect(_activeStepEffectId);
                _activeStepEffectId = null;
            }
        }

        public override void Dispose()
        {
            // Unsubscribes before StopBattle so no boss event arrives while state is being
            // cleared.
            _eventBus?.Unsubscribe<BossDefeatedEvent>(this);
            StopBattle();
            base.Dispose();
        }
    }
}

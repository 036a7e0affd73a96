/*
 * Runs the death screen. On enable it wires the retry and quit buttons for mouse clicks and submit
 * navigation, and it focuses retry. It also types a random tip from TipsConfig into a label one
 * character at a time, and a click anywhere while typing shows the whole tip at once. Retry resets
 * player health, restarts the battle from its checkpoint and pops the current game state, while
 * quit transitions to the main menu state. Each service is looked up through ServiceLocator and
 * skipped if it is not registered.
 */
using System.Collections;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Battle;
using _Project.Code.Gameplay.Health;
using _Project.Code.Gameplay.Player;
using _Project.Code.Gameplay.State;
using UnityEngine;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class DeathScreen : MonoBehaviour
    {
        [SerializeField]
        private TipsConfig _tipsConfig;
        private UIDocument _document;
        private Button _retryButton;
        private Button _quitButton;
        private Label _tipLabel;
        private Coroutine _typingCoroutine;
        private string _fullTipText;
        /// <summary>
        /// True from the start of TypeText until it finishes or a screen click completes the text.
        /// OnScreenClicked ignores clicks while it is false.
        /// </summary>
        private bool _isTyping;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;
            _retryButton = root.Q<Button>("death-retry");
            _quitButton = root.Q<Button>("death-quit");
            _tipLabel = root.Q<Label>("death-message");
            _retryButton?.RegisterCallback<ClickEvent>(OnRetryClicked);
            _retryButton?.RegisterCallback<NavigationSubmitEvent>(OnRetrySubmit);
            _quitButton?.RegisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.RegisterCallback<NavigationSubmitEvent>(OnQuitSubmit);

            // The screen-wide click handler is only used to skip the tip, so it is registered only
            // when the label exists.
            if (_tipLabel != null)
            {
                root.RegisterCallback<ClickEvent>(OnScreenClicked);
            }

            // Focus is deferred by 50 ms instead of being set directly here. With retry focused, a
            // submit action triggers it without a pointer.
            _retryButton?.schedule.Execute(() => _retryButton.Focus()).StartingIn(50);

            StartTypingTip();
        }

        private void OnDisable()
        {
            if (_typingCoroutine != null)
            {
                StopCoroutine(_typingCoroutine);
            }

            _retryButton?.UnregisterCallback<ClickEvent>(OnRetryClicked);
            _retryButton?.UnregisterCallback<NavigationSubmitEvent>(OnRetrySubmit);
            _quitButton?.UnregisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.UnregisterCallback<NavigationSubmitEvent>(OnQuitSubmit);
            var root = _document?.rootVisualElement;

            if (root == null)
            {
                return;
            }

            root.UnregisterCallback<ClickEvent>(OnScreenClicked);
        }

        private void StartTypingTip()
        {
            // Without a config, a label or a non-empty tip, the label keeps its current text and
            // no typing starts.
            if (_tipsConfig == null || _tipLabel == null)
            {
                return;
            }

            _fullTipText = _tipsConfig.GetRandomTip();

            if (string.IsNullOrEmpty(_fullTipText))
            {
                return;
            }

            _tipLabel.text = "";
            _typingCoroutine = StartCoroutine(TypeText());
        }

        private IEnumerator TypeText()
        {
            _isTyping = true;
            // At 30 characters per second each character waits 1/30, about 0.033 s, so a
            // 60-character tip takes about 2 s.
            var delay = 1f / (_tipsConfig?.CharactersPerSecond ?? 30f);

            for (var i = 0; i < _fullTipText.Length; i++)
            {
                // Each step assigns a longer prefix of the tip instead of appending, so the label
                // always holds a prefix of _fullTipText.
                _tipLabel.text = _fullTipText.Substring(0, i + 1);
                // Realtime waits ignore Time.timeScale, so typing goes on even when the game clock
                // is scaled to zero.
                yield return new WaitForSecondsRealtime(delay);
            }

            _isTyping = false;
        }

        private void OnScreenClicked(ClickEvent evt)
        {
            if (!_isTyping || _tipLabel == null)
            {
                return;
            }

            if (_typingCoroutine != null)
            {
                StopCoroutine(_typingCoroutine);
            }

            // The coroutine is stopped first so its next step cannot overwrite the full text with
            // a shorter prefix.
            _tipLabel.text = _fullTipText;
            _isTyping = false;
        }

        private void OnRetrySubmit(NavigationSubmitEvent evt)
        {
            HandleRetry();
        }

        private void OnQuitSubmit(NavigationSubmitEvent evt)
        {
            HandleQuit();
        }

        private void OnRetryClicked(ClickEvent evt)
        {
            HandleRetry();
        }

        private void OnQuitClicked(ClickEvent evt)
        {
            HandleQuit();
        }

        private void HandleRetry()
        {
            // Health is reset first, then the battle restarts from its checkpoint, and the state
            // is popped only after both.
            if (ServiceLocator.TryGet<IPlayerService>(out var playerService) && playerService.HasPlayer)
            {
                playerService.Player.GetComponent<PlayerHealth>()?.ResetHealth();
            }

            if (ServiceLocator.TryGet<IBattleService>(out var battleService))
            {
                battleService.RetryFromCheckpoint();
            }

            if (ServiceLocator.TryGet<IGameStateService>(out var stateService))
            {
                stateService.PopState();
            }
        }

        private void HandleQuit()
        {
            if (ServiceLocator.TryGet<IGameStateService>(out var stateService))
            {
                stateService.TransitionTo<MainMenuState>();
            }
        }
    }
}

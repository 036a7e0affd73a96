/*
 * Shows speaker and text dialogue lines one at a time with a typewriter effect, and raises
 * OnDialogueComplete after the last line is dismissed. Element lookup and input hookup wait for
 * the first GeometryChangedEvent after each enable. SetDialogue may therefore run before the
 * labels exist; the stored lines are displayed once layout arrives. Clicks and submits both go
 * through HandleAdvance: while text is typing, a press reveals the whole line, and otherwise it
 * moves to the next line. The typing coroutine and the audio service's typing sound are started
 * and stopped together, tracked by _isTyping.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using _Project.Code.Gameplay.Sections;
using _Project.Code.Gameplay.Audio;
using _Project.Code.Core.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class IntermissionScreen : MonoBehaviour
    {
        /// <summary>
        /// Reveal rate; 30 gives a wait of about 0.033 s per character.
        /// </summary>
        [SerializeField] private float _charactersPerSecond = 30f;

        private UIDocument _document;
        private Label _speakerLabel;
        private Label _dialogueLabel;
        private VisualElement _continueIndicator;

        private IReadOnlyList<DialogueLine> _lines;
        private int _currentLineIndex;

        private Coroutine _typingCoroutine;
        private bool _isTyping;

        private IAudioService _audioService;

        public event Action OnDialogueComplete;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
            // The audio service is optional. When none is registered, the ?. calls below skip all
            // sound.
            ServiceLocator.TryGet(out _audioService);
        }

        private void OnEnable()
        {
            // The handler unregisters itself, so element lookup runs once per enable.
            _document.rootVisualElement.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            _document.rootVisualElement.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);

            var root = _document.rootVisualElement;
            _speakerLabel = root.Q<Label>("speaker");
            _dialogueLabel = root.Q<Label>("dialogue-line");
            _continueIndicator = root.Q<VisualElement>("continue-indicator");

            root.RegisterCallback<ClickEvent>(OnClicked);
            root.RegisterCallback<NavigationSubmitEvent>(OnSubmit);
            // The root is made focusable, and focus is deferred 50 ms, so navigation submit events
            // reach it without a prior click.
            root.focusable = true;

            root.schedule.Execute(() => root.Focus()).StartingIn(50);

            HideContinueIndicator();
            // Lines passed to SetDialogue before layout could not be typed because the labels were
            // null, so display starts here.
            if (_lines != null && _lines.Count > 0)
            {
                ShowCurrentLine();
            }
        }

        private void OnDisable()
        {
            // Stopping the coroutine first resets _isTyping and the typing sound, since a stopped
            // coroutine never reaches its own cleanup.
            StopTypingCoroutine();

            var root = _document?.rootVisualElement;
            root?.UnregisterCallback<ClickEvent>(OnClicked);
            root?.UnregisterCallback<NavigationSubmitEvent>(OnSubmit);
        }

        public void SetDialogue(IReadOnlyList<DialogueLine> lines)
        {
            // Completes at once so a caller waiting on the event does not stall; any previously
            // set lines stay in place.
            if (lines == null || lines.Count == 0)
            {
                Debug.LogWarning("[IntermissionScreen] No dialogue lines provided");
                OnDialogueComplete?.Invoke();
                return;
            }

            _lines = lines;
            _currentLineIndex = 0;
            ShowCurrentLine();
        }

        public void Clear()
        {
            StopTypingCoroutine();
            _lines = null;
            _currentLineIndex = 0;

            if (_speakerLabel != null)
            {
                _speakerLabel.text = string.Empty;
            }
            if (_dialogueLabel != null)
            {
                _dialogueLabel.text = string.Empty;
            }
        }

        private void ShowCurrentLine()
        {
            if (_lines == null || _currentLineIndex >= _lines.Count)
            {
                return;
            }

            // Stops any running typing before starting more, so two coroutines never write to the
            // label together.
            StopTypingCoroutine();
            HideContinueIndicator();

            var line = _lines[_currentLineIndex];

            if (_speakerLabel != null)
            {
                _speakerLabel.text = line.Speaker ?? string.Empty;
            }

            var text = line.Text ?? string.Empty;
            // Empty text skips typing and shows the continue indicator at once. A null dialogue
            // label does nothing, leaving the line to be shown by OnGeometryChanged.
            if (_dialogueLabel != null && text.Length > 0)
            {
                _typingCoroutine = StartCoroutine(TypeLine(text));
            }
            else if (_dialogueLabel != null)
            {
                _dialogueLabel.text = string.Empty;
                ShowContinueIndicator();
            }
        }

        private IEnumerator TypeLine(string text)
        {
            _isTyping = true;
            _audioService?.PlayTyping();
            _dialogueLabel.text = "";

            // A realtime wait keeps typing going while Time.timeScale is 0. Each character waits
            // at least one frame, so the frame rate caps very high rates.
            float delay = 1f / _charactersPerSecond;
            int totalLength = text.Length;

            for (int i = 0; i < totalLength; ++i)
            {
                // Shows a growing prefix, e.g. "Hi!" appears as "H", "Hi", "Hi!".
                _dialogueLabel.text = text.Substring(0, i + 1);
                yield return new WaitForSecondsRealtime(delay);
            }

            _isTyping = false;
            _audioService?.StopTyping();
            _typingCoroutine = null;
            ShowContinueIndicator();
        }

        private void OnClicked(ClickEvent evt)
        {
            HandleAdvance();
        }

        private void OnSubmit(NavigationSubmitEvent evt)
        {
            HandleAdvance();
        }

        /// <summary>
        /// The first press during typing only completes the line; a press after that advances.
        /// </summary>
        private void HandleAdvance()
        {
            if (_isTyping)
            {
                SkipTyping();
                return;
            }

            AdvanceLine();
        }

        private void SkipTyping()
        {
            StopTypingCoroutine();
            // The coroutine was cut short, so the full text is written directly before the
            // indicator appears.
            if (_lines != null && _currentLineIndex < _lines.Count && _dialogueLabel != null)
            {
                _dialogueLabel.text = _lines[_currentLineIndex].Text ?? string.Empty;
            }
            ShowContinueIndicator();
        }

        private void ShowContinueIndicator()
        {
            if (_continueIndicator != null)
            {
                _continueIndicator.style.display = DisplayStyle.Flex;
            }
        }

        private void HideContinueIndicator()
        {
            if (_continueIndicator != null)
            {
                _continueIndicator.style.display = DisplayStyle.None;
            }
        }

        /// <summary>
        /// Clearing _isTyping here makes the next HandleAdvance treat a press as an advance rather
        /// than a skip.
        /// </summary>
        private void StopTypingCoroutine()
        {
            if (_typingCoroutine != null)
            {
                StopCoroutine(_typingCoroutine);
                _typingCoroutine = null;
            }

            if (_isTyping)
            {
                _isTyping = false;
                _audioService?.StopTyping();
            }
        }

        public void AdvanceLine()
        {
            if (_lines == null)
            {
                return;
            }

            // Once past the last line the index stays there, so each later call raises
            // OnDialogueComplete again until SetDialogue or Clear resets it.
            _currentLineIndex++;

            if (_currentLineIndex >= _lines.Count)
            {
                OnDialogueComplete?.Invoke();
                return;
            }

            ShowCurrentLine();
        }
    }
}

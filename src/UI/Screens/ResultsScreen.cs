/*
 * Results screen with score, max combo and accuracy labels and a Continue button that asks the run
 * service to advance to the next section. Each enable looks up the elements and resets the labels
 * to zero placeholders. SetResults must therefore be called after the screen is enabled, or the
 * reset overwrites its values. Continue answers pointer clicks only.
 */
using _Project.Code.Gameplay.Sections;
using _Project.Code.Core.Services;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class ResultsScreen : MonoBehaviour
    {
        private UIDocument _document;
        private Button _continueButton;
        private Label _scoreLabel;
        private Label _comboLabel;
        private Label _accuracyLabel;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;

            _continueButton = root.Q<Button>("results-continue");
            _scoreLabel = root.Q<Label>("results-score");
            _comboLabel = root.Q<Label>("results-combo");
            _accuracyLabel = root.Q<Label>("results-accuracy");

            _continueButton?.RegisterCallback<ClickEvent>(OnContinueClicked);
            // Runs on every enable, so values from an earlier showing are replaced by the
            // placeholders.
            UpdateResultsDisplay();
        }

        private void OnDisable()
        {
            _continueButton?.UnregisterCallback<ClickEvent>(OnContinueClicked);
        }

        private void OnContinueClicked(ClickEvent evt)
        {
            // If no IRunService is registered, Continue does nothing.
            if (ServiceLocator.TryGet<IRunService>(out var runService))
            {
                runService.AdvanceSection();
            }
        }

        private void UpdateResultsDisplay()
        {
            if (_scoreLabel != null)
            {
                _scoreLabel.text = "0";
            }
            if (_comboLabel != null)
            {
                _comboLabel.text = "0";
            }
            if (_accuracyLabel != null)
            {
                _accuracyLabel.text = "0%";
            }
        }

        /// <summary>
        /// The labels are null until the first OnEnable lookup, so values passed before then are
        /// dropped.
        /// </summary>
        public void SetResults(int score, int maxCombo, float accuracy)
        {
            if (_scoreLabel != null)
            {
                _scoreLabel.text = score.ToString();
            }
            if (_comboLabel != null)
            {
                _comboLabel.text = maxCombo.ToString();
            }
            if (_accuracyLabel != null)
            {
                // P0 treats accuracy as a 0 to 1 fraction: 0.92 shows as 92%, and the spacing and
                // symbol follow the current culture.
                _accuracyLabel.text = $"{accuracy:P0}";
            }
        }
    }
}

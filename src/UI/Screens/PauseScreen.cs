/*
 * Pause overlay with Resume and Quit elements, wired like the main menu to both clicks and
 * navigation submit. Resume pops the current state from the game state service, and Quit
 * transitions that service to MainMenuState. Callbacks are added on each enable and removed on
 * disable. Resume gets focus after 50 ms so a gamepad or keyboard can confirm right away.
 */
using _Project.Code.Gameplay.State;
using _Project.Code.Core.Services;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class PauseScreen : MonoBehaviour
    {
        private UIDocument _document;
        private VisualElement _resumeButton;
        private VisualElement _quitButton;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;

            // Elements are looked up by name on every enable; a missing one is null and ?. skips
            // it.
            _resumeButton = root.Q<VisualElement>("pause-resume");
            _quitButton = root.Q<VisualElement>("pause-quit");

            _resumeButton?.RegisterCallback<ClickEvent>(OnResumeClicked);
            _resumeButton?.RegisterCallback<NavigationSubmitEvent>(OnResumeSubmit);
            _quitButton?.RegisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.RegisterCallback<NavigationSubmitEvent>(OnQuitSubmit);

            _resumeButton?.schedule.Execute(() => _resumeButton.Focus()).StartingIn(50);
        }

        private void OnDisable()
        {
            _resumeButton?.UnregisterCallback<ClickEvent>(OnResumeClicked);
            _resumeButton?.UnregisterCallback<NavigationSubmitEvent>(OnResumeSubmit);
            _quitButton?.UnregisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.UnregisterCallback<NavigationSubmitEvent>(OnQuitSubmit);
        }

        private void OnResumeClicked(ClickEvent evt)
        {
            Resume();
        }

        private void OnResumeSubmit(NavigationSubmitEvent evt)
        {
            Resume();
        }

        private void Resume()
        {
            // Resume pops the current state rather than transitioning to a named one. If no
            // IGameStateService is registered, both buttons do nothing.
            if (ServiceLocator.TryGet<IGameStateService>(out var gameState))
            {
                gameState.PopState();
            }
        }

        private void OnQuitClicked(ClickEvent evt)
        {
            QuitToMenu();
        }

        private void OnQuitSubmit(NavigationSubmitEvent evt)
        {
            QuitToMenu();
        }

        private void QuitToMenu()
        {
            if (ServiceLocator.TryGet<IGameStateService>(out var gameState))
            {
                // Quit goes straight to MainMenuState instead of popping, so it does not return to
                // the state under the pause.
                gameState.TransitionTo<MainMenuState>();
            }
        }
    }
}

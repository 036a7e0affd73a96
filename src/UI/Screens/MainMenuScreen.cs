/*
 * Main menu with Play and Quit elements, each answering both pointer clicks and navigation submit.
 * Play asks the run service to advance the run to its next section, and Quit closes the
 * application. Callbacks are registered on each enable and removed on disable. The Play element
 * gets focus 50 ms after enabling so keyboard or gamepad submit works without a click.
 */
using _Project.Code.Gameplay.Sections;
using _Project.Code.Core.Services;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class MainMenuScreen : MonoBehaviour
    {
        private UIDocument _document;
        private VisualElement _playButton;
        private VisualElement _quitButton;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;

            // Elements are found by name; a missing element stays null and the ?. calls skip its
            // callbacks.
            _playButton = root.Q<VisualElement>("menu-play");
            _quitButton = root.Q<VisualElement>("menu-quit");

            _playButton?.RegisterCallback<ClickEvent>(OnPlayClicked);
            _playButton?.RegisterCallback<NavigationSubmitEvent>(OnPlaySubmit);
            _quitButton?.RegisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.RegisterCallback<NavigationSubmitEvent>(OnQuitSubmit);

            _playButton?.schedule.Execute(() => _playButton.Focus()).StartingIn(50);
        }

        private void OnDisable()
        {
            _playButton?.UnregisterCallback<ClickEvent>(OnPlayClicked);
            _playButton?.UnregisterCallback<NavigationSubmitEvent>(OnPlaySubmit);
            _quitButton?.UnregisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.UnregisterCallback<NavigationSubmitEvent>(OnQuitSubmit);
        }

        private void OnPlayClicked(ClickEvent evt)
        {
            StartGame();
        }

        private void OnPlaySubmit(NavigationSubmitEvent evt)
        {
            StartGame();
        }

        private void StartGame()
        {
            // Without a registered IRunService, pressing Play logs an error and changes nothing.
            if (!ServiceLocator.TryGet<IRunService>(out var runService))
            {
                Debug.LogError("[MainMenuScreen] RunService not available");
                return;
            }

            runService.AdvanceSection();
        }

        private void OnQuitClicked(ClickEvent evt)
        {
            QuitGame();
        }

        private void OnQuitSubmit(NavigationSubmitEvent evt)
        {
            QuitGame();
        }

        private void QuitGame()
        {
            // Application.Quit has no effect inside the Unity editor, so Quit only closes a built
            // player.
            Application.Quit();
        }
    }
}

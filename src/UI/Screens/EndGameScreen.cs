/*
 * Sends the player back to the main menu when the quit element is clicked or submitted. Handlers
 * are attached to that element in OnEnable and removed in OnDisable. If the document has no
 * element with that name, nothing is registered and the screen ignores input.
 */
using UnityEngine;
using UnityEngine.UIElements;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.State;

namespace _Project.Code.Gameplay.UI.Screens
{
    [RequireComponent(typeof(UIDocument))]
    public class EndGameScreen : MonoBehaviour
    {
        private UIDocument _document;
        private VisualElement _quitButton;

        private void Awake()
        {
            _document = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            var root = _document.rootVisualElement;
            _quitButton = root.Q<VisualElement>("endgame-quit");
           
            _quitButton?.RegisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.RegisterCallback<NavigationSubmitEvent>(OnQuitSubmit);
           
            // Focus moves to the quit element after 50 ms, which lets NavigationSubmitEvent reach
            // it without a click first.
            _quitButton?.schedule.Execute(() => _quitButton.Focus()).StartingIn(50);
        }

        private void OnDisable()
        {
            _quitButton?.UnregisterCallback<ClickEvent>(OnQuitClicked);
            _quitButton?.UnregisterCallback<NavigationSubmitEvent>(OnQuitSubmit);
        }

        private void OnQuitClicked(ClickEvent evt)
        {
            GoToMainMenu();
        }

        private void OnQuitSubmit(NavigationSubmitEvent evt)
        {
            GoToMainMenu();
        }

        private void GoToMainMenu()
        {
            // With no IGameStateService registered, the press does nothing.
            if (ServiceLocator.TryGet<IGameStateService>(out var gameState))
                gameState.TransitionTo<MainMenuState>();
        }
    }
}

using _Project.Code.Gameplay.State;
using UnityEngine;

namespace _Project.Code.Gameplay.UI
{
    /// <summary>
    /// Shows and hides the screen of each game state.
    /// </summary>
    public interface IUIService
    {
        void ShowScreen(GameStateType stateType);
        void HideScreen(GameStateType stateType);
        T GetScreen<T>(GameStateType stateType) where T : MonoBehaviour;
    }
}

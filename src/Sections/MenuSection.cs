/*
 * Section asset with no settings of its own that maps to the MainMenu game state.
 */
using _Project.Code.Gameplay.State;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    [CreateAssetMenu(fileName = "MenuSection", menuName = "Config/Sections/Menu")]
    public class MenuSection : GameSection
    {
        public override GameStateType StateType => GameStateType.MainMenu;
    }
}

using UnityEngine;

namespace _Project.Code.Gameplay.State
{
    /// <summary>
    /// State for displaying battle results after run ends.
    /// </summary>
    public class ResultsState : GameState
    {
        public override GameStateType StateType => GameStateType.Results;

        /// <summary>
        /// Only logs; input and screens are left as the previous state set them.
        /// </summary>
        public override void Enter()
        {
            Debug.Log("[ResultsState] Enter");
        }

        public override void Exit()
        {
            Debug.Log("[ResultsState] Exit");
        }
    }
}

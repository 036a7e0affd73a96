/*
 * Configures a cutscene section. It maps to the Cutscene game state and holds an Inspector-edited
 * list of sprites plus fade-in, display and fade-out timings, with defaults of 0.5, 2.5 and 0.3.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.State;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    [CreateAssetMenu(fileName = "CutsceneSection", menuName = "Config/Sections/Cutscene")]
    public class CutsceneSection : GameSection
    {
        public override GameStateType StateType => GameStateType.Cutscene;

        [Header("Images")]
        [field: SerializeField] public List<Sprite> Images { get; private set; } = new();

        [Header("Timing")]
        [field: SerializeField] public float FadeInDuration { get; private set; } = 0.5f;
        [field: SerializeField] public float DisplayDuration { get; private set; } = 2.5f;
        [field: SerializeField] public float FadeOutDuration { get; private set; } = 0.3f;

    }
}

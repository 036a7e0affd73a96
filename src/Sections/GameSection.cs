/*
 * Abstract base for section assets. Each asset carries audio, palette and effect settings set in
 * the Inspector, and each concrete subclass states which game state it belongs to through
 * StateType.
 */
using _Project.Code.Gameplay.Audio;
using _Project.Code.Gameplay.Colors;
using _Project.Code.Gameplay.Effects;
using _Project.Code.Gameplay.State;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    public abstract class GameSection : ScriptableObject
    {
        [field: SerializeField] public AudioConfig Audio { get; private set; }
        [field: SerializeField] public ColorPalette Palette { get; private set; }
        [field: SerializeField] public GameplayEffectConfig SectionEffect { get; private set; }

        public abstract GameStateType StateType { get; }
    }
}

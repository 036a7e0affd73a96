/*
 * Defines a dialogue section asset that always maps to the Dialogue game state. It carries an
 * ordered list of dialogue lines, a background sprite and animation timing values, all exposed
 * read-only. DialogueLine is the serializable per-line record of speaker, text, portrait, position
 * and enter and exit animations.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.State;
using UnityEngine;

namespace _Project.Code.Gameplay.Sections
{
    /// <summary>
    /// Section type for dialogue/visual novel content.
    /// </summary>
    [CreateAssetMenu(fileName = "VisualNovelSection", menuName = "Config/Sections/Visual Novel")]
    public class VisualNovelSection : GameSection
    {
        [Header("Visual Novel Configuration")]
        [SerializeField] private List<DialogueLine> _lines = new List<DialogueLine>();
        [SerializeField] private Sprite _background;

        [Header("Animation Settings")]
        [SerializeField] private float _animationDuration = 0.8f;
        [SerializeField] private float _charactersPerSecond = 30f;

        public override GameStateType StateType => GameStateType.Dialogue;

        #region Public Data Access

        /// <summary>
        /// Returning IReadOnlyList keeps callers from adding or removing lines. Each DialogueLine's
        /// fields are still public and writable.
        /// </summary>
        public IReadOnlyList<DialogueLine> Lines => _lines;
        public Sprite Background => _background;
        public float AnimationDuration => _animationDuration;
        public float CharactersPerSecond => _charactersPerSecond;

        #endregion
    }

    #region Dialogue Data Structures

    /// <summary>
    /// Single line of dialogue data.
    /// </summary>
    [System.Serializable]
    public class DialogueLine
    {
        public string Speaker;

        /// <summary>
        /// The inspector shows this as a text area between 2 and 5 lines tall.
        /// </summary>
        [TextArea(2, 5)]
        public string Text;

        public Sprite Portrait;

        public SpeakerPosition Position;

        public DialogueAnimation EnterAnimation;

        public DialogueAnimation ExitAnimation;
    }

    #endregion
}

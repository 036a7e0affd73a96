using System.Collections.Generic;
using _Project.Code.Gameplay.Sections;
using UnityEngine;

namespace _Project.Code.Gameplay.Battle
{
    /// <summary>
    /// A pause between phases that shows dialogue lines.
    /// </summary>
    [CreateAssetMenu(fileName = "Intermission", menuName = "Config/Battle/Intermission")]
    public class Intermission : BattleStep
    {
        [field: SerializeField] public List<DialogueLine> Lines { get; private set; } = new();

        public override bool IsIntermission => true;
    }
}

using UnityEngine;
using _Project.Code.Gameplay.Colors;

namespace _Project.Code.Gameplay.Tube
{
    /// <summary>
    /// Visual configuration for tube segments, driven by palette colour roles.
    /// Decouples visual identity from spawning configs — one config per tube prefab.
    /// </summary>
    [CreateAssetMenu(fileName = "TubeVisualConfig", menuName = "Config/Tube/TubeVisualConfig")]
    public class TubeVisualConfig : ScriptableObject
    {
        [Header("Tube Colors from Palette")]
        [field: SerializeField]
        public ColorRole FillRole { get; private set; } = ColorRole.Background;

        [field: SerializeField]
        public ColorRole WireRole { get; private set; } = ColorRole.Neutral;

        [field: SerializeField]
        public ColorRole EmissionRole { get; private set; } = ColorRole.Accent;
    }
}

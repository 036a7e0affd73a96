/*
 * A ScriptableObject that maps each color role to a color editable in the inspector, plus an HDR
 * intensity used to brighten roles for glow. Any role not listed in the switch falls back to
 * white.
 */
using UnityEngine;

namespace _Project.Code.Gameplay.Colors
{
    [CreateAssetMenu(fileName = "ColorPalette", menuName = "Config/Colors/ColorPalette")]
    public class ColorPalette : ScriptableObject
    {
        [Header("Core Colors")]
        [field: SerializeField] public Color Zero { get; private set; } = Color.cyan;
        [field: SerializeField] public Color One { get; private set; } = Color.magenta;
        [field: SerializeField] public Color Danger { get; private set; } = Color.red;
        [field: SerializeField] public Color Safe { get; private set; } = Color.green;
        [field: SerializeField] public Color Neutral { get; private set; } = Color.gray;
        [field: SerializeField] public Color Background { get; private set; } = Color.black;
        [field: SerializeField] public Color Accent { get; private set; } = Color.white;
        
        [Header("HDR")]
        [field: SerializeField, Range(1f, 10f)] public float HDRIntensity { get; private set; } = 2f;

        public Color GetColor(ColorRole role)
        {
            return role switch
            {
                ColorRole.Zero => Zero,
                ColorRole.One => One,
                ColorRole.Danger => Danger,
                ColorRole.Safe => Safe,
                ColorRole.Neutral => Neutral,
                ColorRole.Background => Background,
                ColorRole.Accent => Accent,
                _ => Color.white
            };
        }

        /// <summary>
        /// Multiplies RGB by HDRIntensity and keeps alpha; for example, the default cyan (0,1,1) at
        /// the default intensity of 2 becomes (0,2,2) with alpha 1.
        /// </summary>
        public Color GetHDRColor(ColorRole role)
        {
            Color baseColor = GetColor(role);
            return new Color(
                baseColor.r * HDRIntensity,
                baseColor.g * HDRIntensity,
                baseColor.b * HDRIntensity,
                baseColor.a
            );
        }
    }
}

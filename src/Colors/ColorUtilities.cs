using UnityEngine;

namespace _Project.Code.Gameplay.Colors
{
    /// <summary>
    /// Static utility methods for color manipulation.
    /// </summary>
    public static class ColorUtilities
    {
        private static readonly int ColorProperty = Shader.PropertyToID("_Color");
        private static readonly int BaseColorProperty = Shader.PropertyToID("_BaseColor");
        private static readonly int EmissionColorProperty = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Create an HDR color with intensity multiplier.
        /// </summary>
        public static Color ToHDR(Color color, float intensity)
        {
            return new Color(
                color.r * intensity,
                color.g * intensity,
                color.b * intensity,
                color.a
            );
        }

        /// <summary>
        /// Apply color to a material's main color property (URP Lit support).
        /// </summary>
        public static void SetMaterialColor(Material material, Color color)
        {
            if (material == null)
                return;

            // URP shaders name the main colour _BaseColor, so it is tried before the built-in
            // _Color.
            if (material.HasProperty(BaseColorProperty))
            {
                material.SetColor(BaseColorProperty, color);
            }
            else if (material.HasProperty(ColorProperty))
            {
                material.SetColor(ColorProperty, color);
            }
        }

        /// <summary>
        /// Apply color to a specific material property by name.
        /// </summary>
        public static void SetMaterialColor(Material material, string propertyName, Color color)
        {
            if (material == null || string.IsNullOrEmpty(propertyName))
                return;

            int propertyID = Shader.PropertyToID(propertyName);
            if (material.HasProperty(propertyID))
            {
                material.SetColor(propertyID, color);
            }
        }

        /// <summary>
        /// Apply emission color to a material.
        /// </summary>
        public static void SetMaterialEmission(Material material, Color color)
        {
            if (material == null)
                return;

            if (material.HasProperty(EmissionColorProperty))
            {
                // The keyword must be enabled or the shader ignores the emission colour.
                material.EnableKeyword("_EMISSION");
                material.SetColor(EmissionColorProperty, color);
            }
        }

        /// <summary>
        /// Lerp between two colors.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            return Color.Lerp(a, b, t);
        }

        /// <summary>
        /// Get a color with different alpha.
        /// </summary>
        public static Color WithAlpha(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }

        /// <summary>
        /// Desaturate a color by a given amount (0 = no change, 1 = grayscale).
        /// </summary>
        public static Color Desaturate(Color color, float amount)
        {
            // Uses Unity's perceptual grayscale, so amount 1 gives equal channels at that
            // brightness.
            float gray = color.grayscale;
            return Color.Lerp(color, new Color(gray, gray, gray, color.a), amount);
        }

        /// <summary>
        /// Brighten a color by a fixed amount.
        /// </summary>
        public static Color Brighten(Color color, float amount)
        {
            // Clamped at 1, so Brighten never produces an HDR value even from one.
            return new Color(
                Mathf.Min(1f, color.r + amount),
                Mathf.Min(1f, color.g + amount),
                Mathf.Min(1f, color.b + amount),
                color.a
            );
        }

        /// <summary>
        /// Darken a color by a fixed amount.
        /// </summary>
        public static Color Darken(Color color, float amount)
        {
            return new Color(
                Mathf.Max(0f, color.r - amount),
                Mathf.Max(0f, color.g - amount),
                Mathf.Max(0f, color.b - amount),
                color.a
            );
        }
    }
}

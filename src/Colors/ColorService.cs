/*
 * A registered service that holds the active palette and answers color queries for the game.
 * InitializeAsync selects the default palette; until a palette exists, GetColor and GetHDRColor
 * log a warning and return white. SetPalette swaps the palette and raises OnPaletteChanged, so
 * subscribers such as ColorApplier reapply their colors. UI Toolkit elements are colored on
 * request through ApplyColorToElement.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using _Project.Code.Core.Services;

namespace _Project.Code.Gameplay.Colors
{
    /// <summary>
    /// MonoBehaviour service that manages the game's color palette.
    /// Provides color lookup by role and applies palettes to game objects.
    /// </summary>
    public class ColorService : MonoBehaviourService<IColorService>, IColorService
    {
        [SerializeField] private ColorPalette _defaultPalette;

        private ColorPalette _activePalette;

        public ColorPalette ActivePalette => _activePalette;

        public event Action OnPaletteChanged;

        public override UniTask InitializeAsync()
        {
            if (_defaultPalette != null)
            {
                _activePalette = _defaultPalette;
            }
            else
            {
                Debug.LogWarning("[ColorService] No default palette assigned");
            }

            return UniTask.CompletedTask;
        }

        public Color GetColor(ColorRole role)
        {
            if (_activePalette == null)
            {
                Debug.LogWarning("[ColorService] No active palette, returning white");
                return Color.white;
            }

            return _activePalette.GetColor(role);
        }

        public Color GetHDRColor(ColorRole role)
        {
            if (_activePalette == null)
            {
                Debug.LogWarning("[ColorService] No active palette, returning white");
                return Color.white;
            }

            return _activePalette.GetHDRColor(role);
        }

        public string GetColorHex(ColorRole role)
        {
            // ToHtmlStringRGB gives six hex digits without a leading '#', so alpha is dropped.
            return ColorUtility.ToHtmlStringRGB(GetColor(role));
        }

        public void ApplyPaletteToUI(VisualElement root)
        {
        }

        public void ApplyColorToElement(VisualElement element, ColorRole role, bool applyToBackground = false)
        {
            // Unlike GetColor, this returns quietly with no warning when no palette is active.
            if (element == null || _activePalette == null)
                return;

            Color color = GetColor(role);

            // The flag picks the element's background color; otherwise the text color is set.
            if (applyToBackground)
            {
                element.style.backgroundColor = color;
            }
            else
            {
                element.style.color = color;
            }
        }

        public void SetPalette(ColorPalette palette)
        {
            if (palette == null)
            {
                Debug.LogWarning("[ColorService] Attempted to set null palette");
                return;
            }

            _activePalette = palette;
            // Subscribers run synchronously before the log line. The event fires for any non-null
            // palette, even the same one that is already active.
            OnPaletteChanged?.Invoke();

            Debug.Log($"[ColorService] Palette changed to: {palette.name}");
        }
    }
}

using System;
using UnityEngine;

namespace _Project.Code.Gameplay.Colors
{
    /// <summary>
    /// Resolves colour roles against the active palette.
    /// </summary>
    public interface IColorService
    {
        event Action OnPaletteChanged;

        Color GetColor(ColorRole role);
        Color GetHDRColor(ColorRole role);
        void SetPalette(ColorPalette palette);
    }
}

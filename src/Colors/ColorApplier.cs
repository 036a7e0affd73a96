/*
 * Copies palette colors from the registered color service into one renderer through a
 * MaterialPropertyBlock, so the values override the material per object without editing the shared
 * material. On enable it finds the renderer and service, subscribes to palette changes and applies
 * the colors once. Start retries the lookup if the service was not registered yet, and OnDisable
 * unsubscribes. Four independent toggles choose which shader properties are written, and each
 * setter stores a new role and reapplies immediately.
 */
using _Project.Code.Core.Services;
using UnityEngine;

namespace _Project.Code.Gameplay.Colors
{
    /// <summary>
    /// Applies palette colors to renderers using MaterialPropertyBlock.
    /// Attach to any GameObject with a Renderer to make it palette-aware.
    /// </summary>
    public class ColorApplier : MonoBehaviour
    {
        /// <summary>
        /// Property IDs are resolved once for the type, so ApplyColors does no string lookups on
        /// each palette change.
        /// </summary>
        private static readonly int TintColorID = Shader.PropertyToID("_TintColor");
        private static readonly int GlowColorID = Shader.PropertyToID("_GlowColor");
        private static readonly int EffectColorID = Shader.PropertyToID("_EffectColor");
        private static readonly int DarkColorID = Shader.PropertyToID("_DarkColor");
        private static readonly int MidColorID = Shader.PropertyToID("_MidColor");
        private static readonly int LightColorID = Shader.PropertyToID("_LightColor");

        [Header("Palette Colors")]
        [SerializeField] private bool _applyPrimary = true;
        [SerializeField] private ColorRole _primaryRole = ColorRole.Neutral;

        [SerializeField] private bool _applyGlow;
        [SerializeField] private ColorRole _glowRole = ColorRole.Accent;

        [SerializeField] private bool _applyEffect;
        [SerializeField] private ColorRole _effectRole = ColorRole.Accent;

        [Header("Band Colors (Banded Shaders)")]
        [SerializeField] private bool _applyBands;
        
        [SerializeField] private ColorRole _darkBandRole = ColorRole.Neutral;
        [SerializeField] private ColorRole _midBandRole = ColorRole.Neutral;
        [SerializeField] private ColorRole _lightBandRole = ColorRole.Neutral;

        [Header("References")]
        [SerializeField] private Renderer _renderer;

        private IColorService _colorService;
        private MaterialPropertyBlock _propertyBlock;

        private void OnEnable()
        {
            if (_renderer == null)
                _renderer = GetComponent<Renderer>();

            // If the lookup fails here, nothing is subscribed and Start gets a second attempt.
            if (ServiceLocator.TryGet(out _colorService))
            {
                _colorService.OnPaletteChanged += ApplyColors;
                ApplyColors();
            }
        }

        private void OnDisable()
        {
            if (_colorService != null)
                _colorService.OnPaletteChanged -= ApplyColors;
        }

        private void Start()
        {
            // This covers a service that registers after OnEnable but before Start; the null check
            // stops a successful OnEnable from subscribing a second time.
            if (_colorService == null && ServiceLocator.TryGet(out _colorService))
            {
                _colorService.OnPaletteChanged += ApplyColors;
                ApplyColors();
            }
        }

        public void ApplyColors()
        {
            // Does nothing until both a renderer and the service are available.
            if (_renderer == null || _colorService == null)
                return;

            if (_propertyBlock == null)
                _propertyBlock = new MaterialPropertyBlock();

            // The renderer's current block is read first, so values set on it by other code
            // survive and only the enabled properties below are overwritten.
            _renderer.GetPropertyBlock(_propertyBlock);

            if (_applyPrimary)
            {
                Color primaryColor = _colorService.GetColor(_primaryRole);
                _propertyBlock.SetColor(TintColorID, primaryColor);
            }

            if (_applyGlow)
            {
                // Glow uses the HDR variant, which scales RGB by the palette intensity, so its
                // channels can exceed 1.
                Color glowColor = _colorService.GetHDRColor(_glowRole);
                _propertyBlock.SetColor(GlowColorID, glowColor);
            }

            if (_applyEffect)
            {
                Color effectColor = _colorService.GetColor(_effectRole);
                _propertyBlock.SetColor(EffectColorID, effectColor);
            }

            // The band toggle writes all three band properties together, for shaders with dark,
            // mid and light bands.
            if (_applyBands)
            {
                Color darkColor = _colorService.GetColor(_darkBandRole);
                Color midColor = _colorService.GetColor(_midBandRole);
                Color lightColor = _colorService.GetColor(_lightBandRole);
                _propertyBlock.SetColor(DarkColorID, darkColor);
                _propertyBlock.SetColor(MidColorID, midColor);
                _propertyBlock.SetColor(LightColorID, lightColor);
            }

            // The renderer sees none of the changes until this call; the same block object is
            // reused on later calls.
            _renderer.SetPropertyBlock(_propertyBlock);
        }

        /// <summary>
        /// The setters change only the role; a slot whose toggle is off stores the new role but
        /// still writes nothing.
        /// </summary>
        public void SetPrimaryRole(ColorRole role)
        {
            _primaryRole = role;
            ApplyColors();
        }

        public void SetGlowRole(ColorRole role)
        {
            _glowRole = role;
            ApplyColors();
        }

        public void SetEffectRole(ColorRole role)
        {
            _effectRole = role;
            ApplyColors();
        }

        public void SetBandRoles(ColorRole dark, ColorRole mid, ColorRole light)
        {
            _darkBandRole = dark;
            _midBandRole = mid;
            _lightBandRole = light;
            ApplyColors();
        }
    }
}

/*
 * Describes one effect as an asset: an id, a length built from bars and note values, fade-in and
 * fade-out note values, a list of tempo modifiers, and a VisualOverrides block. These classes only
 * hold data; GameplayConfigurator passes a whole asset to the effects service, which reads it.
 * VisualOverrides groups screen effect settings into blocks. Each block has an Enabled flag
 * followed by its parameters, and every block starts disabled.
 */
using System.Collections.Generic;
using _Project.Code.Gameplay.Conductor;
using UnityEngine;

namespace _Project.Code.Gameplay.Effects
{
	[CreateAssetMenu(menuName = "Config/Effects/GameplayEffect")]
	public class GameplayEffectConfig : ScriptableObject
	{
		/// <summary>
		/// Nothing here checks that ids are unique or non-empty across assets.
		/// </summary>
		[field: SerializeField]
		public string EffectId { get; private set; }

		[field: Header("Timing")]
		[field: SerializeField]
		public BarCount DurationBars { get; private set; }

		[field: SerializeField]
		public NoteValue DurationNotes { get; private set; } = NoteValue.Whole; // Additional duration in note values

		[field: SerializeField]
		public bool Permanent { get; private set; } = false; // If true, ignore duration

		/// <summary>
		/// By default the fade-out, an eighth note, is twice as long as the fade-in, a sixteenth
		/// note.
		/// </summary>
		[field: SerializeField]
		public NoteValue FadeIn { get; private set; } = NoteValue.Sixteenth;

		[field: SerializeField]
		public NoteValue FadeOut { get; private set; } = NoteValue.Eighth;

		[field: Header("Tempo Modifiers")]
		[field: SerializeField]
		public List<ChannelModifier> TempoModifiers { get; private set; } = new List<ChannelModifier>();

		[field: Header("Visuals")]
		[field: SerializeField]
		public VisualOverrides Visuals { get; private set; } = new VisualOverrides();
	}

	[System.Serializable]
	public class VisualOverrides
	{
		[Header("Vignette")]
		public bool VignetteEnabled = false;

		/// <summary>
		/// Range attributes only clamp sliders in the inspector; values assigned from code are not
		/// limited by them.
		/// </summary>
		[Range(0f, 1f)] public float VignetteIntensity = 0.4f;
		[Range(0.01f, 1f)] public float VignetteSoftness = 0.5f;

		[Header("Letterbox")]
		public bool LetterboxEnabled = false;

		/// <summary>
		/// Unlike the slider fields, a field without Range, such as this one, accepts any float
		/// typed in the inspector, including zero or negatives.
		/// </summary>
		public float LetterboxAspect = 2.35f;

		[Header("Border")]
		public bool BorderEnabled = false;

		[Range(0f, 0.5f)] public float BorderWidth = 0.02f;
		public Color BorderColor = Color.black;

		[Header("Color Tint")]
		public bool ColorTintEnabled = false;

		[Range(0f, 1f)] public float ColorTintIntensity = 0.5f;
		public Color ColorTint = Color.white;

		[Header("Saturation")]
		public bool SaturationEnabled = false;

		public float Saturation = 1.2f;

		[Header("Contrast")]
		public bool ContrastEnabled = false;

		public float Contrast = 1.1f;

		[Header("Sepia")]
		public bool SepiaEnabled = false;

		[Range(0f, 1f)] public float SepiaStrength = 1f;

		[Header("Posterize")]
		public bool PosterizeEnabled = false;

		[Range(2f, 32f)] public float PosterizeLevels = 8f;

		[Header("Bloom")]
		public bool BloomEnabled = false;

		public float BloomThreshold = 1f;
		public float BloomIntensity = 1f;
		[Range(1f, 10f)] public float BloomRadius = 3f;

		[Header("Chromatic Aberration")]
		public bool ChromaticAberrationEnabled = false;

		[Range(0f, 0.1f)] public float ChromaticAberrationIntensity = 0.01f;

		[Header("Glitch Block")]
		public bool GlitchEnabled = false;

		[Range(0f, 1f)] public float GlitchIntensity = 0.1f;
		public float GlitchBlockSize = 10f;

		[Header("Wave Distortion")]
		public bool WaveEnabled = false;

		public float WaveAmplitude = 0.01f;
		public float WaveFrequency = 10f;
		public float WaveSpeed = 1f;

		[Header("Barrel Distortion")]
		public bool BarrelEnabled = false;

		/// <summary>
		/// The range spans both signs, so the slider allows negative strengths as well as positive
		/// ones.
		/// </summary>
		[Range(-1f, 1f)] public float BarrelStrength = 0.2f;

		[Header("Scanlines")]
		public bool ScanlinesEnabled = false;

		[Range(0f, 1f)] public float ScanlinesIntensity = 0.2f;
		public float ScanlinesFrequency = 200f;

		[Header("Static Noise")]
		public bool StaticNoiseEnabled = false;

		[Range(0f, 1f)] public float StaticNoiseIntensity = 0.1f;

		[Header("Tracking Distortion")]
		public bool TrackingEnabled = false;

		[Range(0f, 5f)] public float TrackingIntensity = 1f;

		[Header("Color Bleed")]
		public bool ColorBleedEnabled = false;

		[Range(0f, 0.05f)] public float ColorBleedAmount = 0.005f;

		[Header("Pixelate")]
		public bool PixelateEnabled = false;

		/// <summary>
		/// An int range gives a whole-number slider, so block size steps by one from 1 to 64.
		/// </summary>
		[Range(1, 64)] public int PixelateBlockSize = 4;

		[Header("Dithering")]
		public bool DitheringEnabled = false;

		[Range(2f, 32f)] public float DitheringLevels = 4f;

		[Header("Halftone")]
		public bool HalftoneEnabled = false;

		public float HalftoneSize = 8f;

		[Header("Kuwahara")]
		public bool KuwaharaEnabled = false;

		[Range(1, 10)] public int KuwaharaRadius = 3;

		[Header("Oil Paint")]
		public bool OilPaintEnabled = false;

		[Range(1f, 10f)] public float OilPaintRadius = 4f;

		[Header("Watercolor")]
		public bool WatercolorEnabled = false;

		[Range(1f, 5f)] public float WatercolorBleed = 2f;

		[Header("Fog")]
		public bool FogEnabled = false;

		[Range(0f, 10f)] public float FogDensity = 1f;
		public float FogStart = 10f;
		public float FogEnd = 50f;
		/// <summary>
		/// The three-argument Color constructor sets alpha to 1, so the default fog color is fully
		/// opaque.
		/// </summary>
		public Color FogColor = new Color(0.5f, 0.6f, 0.7f);

		[Header("Depth of Field")]
		public bool DepthOfFieldEnabled = false;

		public float DoFFocusDistance = 10f;
		public float DoFFocusRange = 5f;
		[Range(0f, 5f)] public float DoFBlurAmount = 1f;

		[Header("Edge Detection")]
		public bool EdgeDetectionEnabled = false;

		[Range(0f, 1f)] public float EdgeThreshold = 0.5f;
		public Color EdgeColor = Color.black;

		[Header("Sharpen")]
		public bool SharpenEnabled = false;

		[Range(0f, 2f)] public float SharpenStrength = 0.5f;

		[Header("FXAA")]
		public bool FXAAEnabled = false;

		[Header("Tone Mapping")]
		public bool ToneMappingEnabled = false;

		/// <summary>
		/// Stored as a plain int rather than an enum, so the inspector accepts values outside the
		/// commented 0 to 2 set.
		/// </summary>
		public int ToneMappingMode = 2; // 0=None, 1=Neutral, 2=ACES
		public float ToneMappingExposure = 1f;

		[Header("Screen Shake")]
		public bool ShakeEnabled = false;

		[Range(0f, 1f)] public float ShakeIntensity = 0.1f;
		[Range(1, 100)] public int ShakeVibrato = 10;
		[Range(0f, 90f)] public float ShakeRandomness = 90f;
		/// <summary>
		/// Position and rotation shake are separate flags, and by default only position is switched
		/// on.
		/// </summary>
		public bool ShakePosition = true;
		public bool ShakeRotation = false;
	}
}

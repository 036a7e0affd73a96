/*
 * Turns gameplay effect configs into time-limited changes: tempo modifiers registered with the
 * conductor, post-processing overrides on a runtime volume profile, and camera shakes. ApplyEffect
 * stores a record for each effect under a generated id, holding its start beat, duration, modifier
 * ids, captured parameter baselines and tweens. Update ends expired records by beat, and
 * RemoveEffect or RemoveEffectsBySource ends them on demand. Removal kills running tweens, drops
 * modifiers and fades parameters back to their baselines, or hands a baseline to a later effect on
 * the same parameter. CleanupEffect then strips unused volume components and drops the record.
 * InitializeAsync supplies the conductor, profile and camera; before it runs, durations fall back
 * to defaults and visuals and shake are skipped.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using _Project.Code.Core.Services;
using _Project.Code.Gameplay.Conductor;

namespace _Project.Code.Gameplay.Effects
{
    /// <summary>
    /// Service that manages gameplay effects from song data.
    /// Converts GameplayEffectConfig to tempo modifiers and visual effects.
    /// </summary>
    public class EffectsService : MonoBehaviourService<IEffectsService>, IEffectsService
    {
        /// <summary>
        /// Volume that carries the runtime profile. When it is left unassigned, InitializeAsync
        /// uses a Volume on the same GameObject or adds one.
        /// </summary>
        [SerializeField] private Volume _effectsVolume;
        
        /// <summary>
        /// Resolved once in InitializeAsync and may stay null. Every use is null-checked; without
        /// it durations and fades use fixed fallbacks and Update never expires effects.
        /// </summary>
        private IConductor _conductor;
        /// <summary>
        /// Keyed by the generated effect id. An entry stays here through its whole fade-out and
        /// leaves only in CleanupEffect, so HasEffect and FindNextHolder still see effects that are
        /// fading.
        /// </summary>
        private readonly Dictionary<string, ActiveGameplayEffect> _activeEffects = new();
        
        // Runtime volume profile for dynamic effect application
        private VolumeProfile _runtimeProfile;
        
        // Track effect IDs for generating unique IDs
        private int _nextEffectId;
        
        // Track created volume components by effect ID for cleanup
        private readonly Dictionary<string, List<Type>> _effectComponents = new();
        
        // Camera shake target
        private Camera _mainCamera;
        /// <summary>
        /// Local pose captured once at initialization. Shake completion and RemoveEffect snap the
        /// camera back to this pose, not to wherever it was when a shake began.
        /// </summary>
        private Vector3 _cameraOriginalPosition;
        private Quaternion _cameraOriginalRotation;

        /// <summary>
        /// Raised at the end of ApplyEffect with the config that was just applied.
        /// </summary>
        public event Action<GameplayEffectConfig> OnEffectApplied;
        /// <summary>
        /// Raised from CleanupEffect once the fade-out has finished, not at the moment removal
        /// starts.
        /// </summary>
        public event Action<GameplayEffectConfig> OnEffectRemoved;

        /// <summary>
        /// Resolves the conductor, prepares a volume with a fresh profile and caches the camera
        /// pose. It runs synchronously and logs instead of failing when the conductor is missing.
        /// </summary>
        public override UniTask InitializeAsync()
        {
            // TryGet leaves _conductor null when no conductor is registered, and initialization
            // carries on with fallbacks.
            ServiceLocator.TryGet<IConductor>(out _conductor);
            
            if (_conductor == null)
            {
                Debug.LogError("[EffectsService] Conductor not available.");
            }

            // Get or find the effects volume; one assigned in the inspector is kept
            if (_effectsVolume == null)
            {
                // A volume assigned in the inspector takes precedence; this lookup runs only when
                // none was set.
                _effectsVolume = gameObject.GetComponent<Volume>();
            }
            if (_effectsVolume == null)
            {
                // Create a local volume if none exists
                _effectsVolume = gameObject.AddComponent<Volume>();
            }
            
            // Create a runtime profile for dynamic effects
            _runtimeProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            // Replaces any profile the volume already had, so it renders only the components this
            // service adds at runtime. OnDestroy destroys this profile.
            _effectsVolume.profile = _runtimeProfile;
            
            // Set high priority so gameplay effects override passive effects
            _effectsVolume.priority = 100f;
            
            // Enable the volume globally
            _effectsVolume.isGlobal = true;
            // Global scope and full weight apply the profile regardless of camera position,
            // without partial blending.
            _effectsVolume.weight = 1f;
            
            // Cache main camera for shake effects
            _mainCamera = Camera.main;
            // Camera.main is null when no camera carries the MainCamera tag; ApplyEffect then
            // skips every shake.
            if (_mainCamera != null)
            {
                _cameraOriginalPosition = _mainCamera.transform.localPosition;
                _cameraOriginalRotation = _mainCamera.transform.localRotation;
            }

            // All setup above is synchronous, so an already completed task is returned.
            return UniTask.CompletedTask;
        }

        /// <summary>
        /// Returns the generated effect id, or null for a null config. durationOverride is in beats
        /// and replaces the computed duration. Modifiers, visual overrides and shake all start
        /// right away, and the record is stored before OnEffectApplied fires.
        /// </summary>
        public string ApplyEffect(GameplayEffectConfig config, float? durationOverride = null)
        {
            if (config == null)
            {
                Debug.LogWarning("[EffectsService] Attempted to apply null effect config.");
                return null;
            }

            // Post-increment: the first call yields "effect_0" and leaves the counter at 1, and
            // Order below then receives that incremented value of 1. Each later call gets a higher
            // number, so Order grows with every applied effect.
            string effectId = $"effect_{_nextEffectId++}";
            
            // Calculate duration in beats
            float durationBeats;
            if (config.Permanent)
            {
                // TempoModifier.Permanent (float.MaxValue) plus a StartBeat stays effectively
                // infinite, and Update also skips Permanent configs, so only RemoveEffect or
                // RemoveEffectsBySource ends these effects.
                durationBeats = TempoModifier.Permanent; // Permanent until removed
            }
            else if (_conductor != null)
            {
                // The bar and note durations are converted separately and summed. For example, if
                // ToBeats gives 8 for the bars and 2 for the notes, the effect lasts 10 beats.
                float barsInBeats = _conductor.ToBeats(config.DurationBars);
                float notesInBeats = _conductor.ToBeats(config.DurationNotes);
                durationBeats = barsInBeats + notesInBeats;
            }
            else
            {
                // Without a conductor nothing converts bars to beats, so non-permanent effects get
                // 4 beats. Update does not run its expiry check in that case either.
                durationBeats = 4f; // Fallback
            }

            // The override wins over both the permanent and the computed duration. A Permanent
            // config still never expires in Update, but its tempo modifiers and shake take the
            // overridden length.
            if (durationOverride.HasValue)
            {
                durationBeats = durationOverride.Value;
            }

            // Create active effect tracking
            var activeEffect = new ActiveGameplayEffect
            {
                Id = effectId,
                Order = _nextEffectId,
                Config = config,
                StartBeat = _conductor?.TotalBeats ?? 0f,
                DurationBeats = durationBeats
            };

            // Apply tempo modifiers
            if (_conductor != null)
            {
                // One conductor modifier per configured entry. All of them share the effect's
                // duration and carry effectId as their source.
                foreach (var modConfig in config.TempoModifiers)
                {
                    var modifier = new TempoModifier(
                        modConfig.Multiplier,
                        durationBeats,
                        modConfig.Priority,
                        effectId
                    );
                    
                    // The ids returned by the conductor are kept so RemoveEffect can take these
                    // modifiers out again.
                    string modifierId = _conductor.AddModifier(modConfig.Channel, modifier);
                    activeEffect.ModifierIds.Add(modifierId);
                }
            }

            // Apply visual effects via runtime volume
            if (config.Visuals != null && _runtimeProfile != null)
            {
                // Fade-in is converted to seconds because the tweens run on DOTween's clock.
                // Without a conductor a fixed 0.1 s is used.
                float fadeInSeconds = _conductor?.ToSeconds(config.FadeIn) ?? 0.1f;
                ApplyVisualOverrides(config.Visuals, fadeInSeconds, activeEffect);
            }
            
            // Apply screen shake separately (uses camera transform, not volume)
            if (config.Visuals != null && config.Visuals.ShakeEnabled && _mainCamera != null)
            {
                // The shake spans the whole effect, converted from beats to seconds, or 1 s
                // without a conductor.
                float durationSeconds = _conductor?.BeatsToSeconds(durationBeats) ?? 1f;
                ApplyScreenShake(config.Visuals, durationSeconds, activeEffect);
            }

            // The record is stored last, once every modifier and tween it refers to exists.
            _activeEffects[effectId] = activeEffect;
            
            OnEffectApplied?.Invoke(config);
            return effectId;
        }
        
        /// <summary>
        /// Apply visual overrides to the runtime volume profile.
        /// </summary>
        private void ApplyVisualOverrides(VisualOverrides overrides, float fadeIn, ActiveGameplayEffect effect)
        {
            // Collects the component types this effect enables. Every block follows the same
            // steps: get or add the component, switch it on, capture each parameter's current
            // value as a baseline, then tween it to the configured target. Keys have the form
            // "prefix.field". The field must match the component's public field name and the
            // prefix must appear in the GetXxxParameterByKey switches, or fade-out cannot find the
            // parameter.
            var componentTypes = new List<Type>();
            
            // Vignette
            if (overrides.VignetteEnabled)
            {
                // The component is shared with any other active effect that enabled it, so both
                // effects write the same parameters.
                var vignette = GetOrAddComponent<WorkbenchVignette>();
                // The enable switch is not part of the baselines; it goes away only when
                // CleanupEffect removes the component.
                vignette.enable.Override(true);
                // The baseline is read now. If an earlier effect is still fading in, this effect's
                // baseline is that mid-tween value.
                CaptureAndTweenFloat(effect, "vignette.intensity", vignette.intensity, overrides.VignetteIntensity, fadeIn);
                CaptureAndTweenFloat(effect, "vignette.softness", vignette.softness, overrides.VignetteSoftness, fadeIn);
                componentTypes.Add(typeof(WorkbenchVignette));
            }
            
            // Letterbox
            if (overrides.LetterboxEnabled)
            {
                var letterbox = GetOrAddComponent<WorkbenchLetterbox>();
                letterbox.enable.Override(true);
                CaptureAndTweenFloat(effect, "letterbox.aspect", letterbox.aspect, overrides.LetterboxAspect, fadeIn);
                componentTypes.Add(typeof(WorkbenchLetterbox));
            }
            
            // Border
            if (overrides.BorderEnabled)
            {
                var border = GetOrAddComponent<WorkbenchBorder>();
                border.enable.Override(true);
                CaptureAndTweenFloat(effect, "border.width", border.width, overrides.BorderWidth, fadeIn);
                // Colors have their own baseline dictionary and tween overload, so they are
                // restored separately from the floats.
                CaptureAndTweenColor(effect, "border.color", border.color, overrides.BorderColor, fadeIn);
                componentTypes.Add(typeof(WorkbenchBorder));
            }
            
            // ColorTint
            if (overrides.ColorTintEnabled)
            {
                var colorTint = GetOrAddComponent<WorkbenchColorTint>();
                colorTint.enable.Override(true);
                CaptureAndTweenFloat(effect, "colortint.intensity", colorTint.intensity, overrides.ColorTintIntensity, fadeIn);
                CaptureAndTweenColor(effect, "colortint.tint", colorTint.tint, overrides.ColorTint, fadeIn);
                componentTypes.Add(typeof(WorkbenchColorTint));
            }
            
            // Saturation
            if (overrides.SaturationEnabled)
            {
                var saturation = GetOrAddComponent<WorkbenchSaturation>();
                saturation.enable.Override(true);
                CaptureAndTweenFloat(effect, "saturation.saturation", saturation.saturation, overrides.Saturation, fadeIn);
                componentTypes.Add(typeof(WorkbenchSaturation));
            }
            
            // Contrast
            if (overrides.ContrastEnabled)
            {
                var contrast = GetOrAddComponent<WorkbenchContrast>();
                contrast.enable.Override(true);
                CaptureAndTweenFloat(effect, "contrast.contrast", contrast.contrast, overrides.Contrast, fadeIn);
                componentTypes.Add(typeof(WorkbenchContrast));
            }
            
            // Sepia
            if (overrides.SepiaEnabled)
            {
                var sepia = GetOrAddComponent<WorkbenchSepia>();
                sepia.enable.Override(true);
                CaptureAndTweenFloat(effect, "sepia.strength", sepia.strength, overrides.SepiaStrength, fadeIn);
                componentTypes.Add(typeof(WorkbenchSepia));
            }
            
            // Posterize
            if (overrides.PosterizeEnabled)
            {
                var posterize = GetOrAddComponent<WorkbenchPosterize>();
                posterize.enable.Override(true);
                // Levels are tweened as a float here, which is why the float lookup table also
                // lists posterize.
                CaptureAndTweenFloat(effect, "posterize.levels", posterize.levels, overrides.PosterizeLevels, fadeIn);
                componentTypes.Add(typeof(WorkbenchPosterize));
            }
            
            // Bloom
            if (overrides.BloomEnabled)
            {
                // Three bloom parameters are captured under separate keys, and each one is
                // restored or handed over on its own at removal.
                var bloom = GetOrAddComponent<WorkbenchBloom>();
                bloom.enable.Override(true);
                CaptureAndTweenFloat(effect, "bloom.threshold", bloom.threshold, overrides.BloomThreshold, fadeIn);
                CaptureAndTweenFloat(effect, "bloom.intensity", bloom.intensity, overrides.BloomIntensity, fadeIn);
                CaptureAndTweenFloat(effect, "bloom.radius", bloom.radius, overrides.BloomRadius, fadeIn);
                componentTypes.Add(typeof(WorkbenchBloom));
            }
            
            // ChromaticAberration
            if (overrides.ChromaticAberrationEnabled)
            {
                var chroma = GetOrAddComponent<WorkbenchChromaticAberration>();
                chroma.enable.Override(true);
                CaptureAndTweenFloat(effect, "chromatic.intensity", chroma.intensity, overrides.ChromaticAberrationIntensity, fadeIn);
                componentTypes.Add(typeof(WorkbenchChromaticAberration));
            }
            
            // Glitch
            if (overrides.GlitchEnabled)
            {
                var glitch = GetOrAddComponent<WorkbenchGlitchBlock>();
                glitch.enable.Override(true);
                CaptureAndTweenFloat(effect, "glitch.intensity", glitch.intensity, overrides.GlitchIntensity, fadeIn);
                CaptureAndTweenFloat(effect, "glitch.blockSize", glitch.blockSize, overrides.GlitchBlockSize, fadeIn);
                componentTypes.Add(typeof(WorkbenchGlitchBlock));
            }
            
            // Wave
            if (overrides.WaveEnabled)
            {
                var wave = GetOrAddComponent<WorkbenchWaveDistortion>();
                wave.enable.Override(true);
                CaptureAndTweenFloat(effect, "wave.amplitude", wave.amplitude, overrides.WaveAmplitude, fadeIn);
                CaptureAndTweenFloat(effect, "wave.frequency", wave.frequency, overrides.WaveFrequency, fadeIn);
                CaptureAndTweenFloat(effect, "wave.speed", wave.speed, overrides.WaveSpeed, fadeIn);
                componentTypes.Add(typeof(WorkbenchWaveDistortion));
            }
            
            // Barrel
            if (overrides.BarrelEnabled)
            {
                var barrel = GetOrAddComponent<WorkbenchBarrelDistortion>();
                barrel.enable.Override(true);
                CaptureAndTweenFloat(effect, "barrel.strength", barrel.strength, overrides.BarrelStrength, fadeIn);
                componentTypes.Add(typeof(WorkbenchBarrelDistortion));
            }
            
            // Scanlines
            if (overrides.ScanlinesEnabled)
            {
                var scanlines = GetOrAddComponent<WorkbenchScanlines>();
                scanlines.enable.Override(true);
                CaptureAndTweenFloat(effect, "scanlines.intensity", scanlines.intensity, overrides.ScanlinesIntensity, fadeIn);
                CaptureAndTweenFloat(effect, "scanlines.frequency", scanlines.frequency, overrides.ScanlinesFrequency, fadeIn);
                componentTypes.Add(typeof(WorkbenchScanlines));
            }
            
            // StaticNoise
            if (overrides.StaticNoiseEnabled)
            {
                var noise = GetOrAddComponent<WorkbenchStaticNoise>();
                noise.enable.Override(true);
                CaptureAndTweenFloat(effect, "staticnoise.intensity", noise.intensity, overrides.StaticNoiseIntensity, fadeIn);
                componentTypes.Add(typeof(WorkbenchStaticNoise));
            }
            
            // Tracking
            if (overrides.TrackingEnabled)
            {
                var tracking = GetOrAddComponent<WorkbenchTrackingDistortion>();
                tracking.enable.Override(true);
                CaptureAndTweenFloat(effect, "tracking.intensity", tracking.intensity, overrides.TrackingIntensity, fadeIn);
                componentTypes.Add(typeof(WorkbenchTrackingDistortion));
            }
            
            // ColorBleed
            if (overrides.ColorBleedEnabled)
            {
                var colorBleed = GetOrAddComponent<WorkbenchColorBleed>();
                colorBleed.enable.Override(true);
                CaptureAndTweenFloat(effect, "colorbleed.amount", colorBleed.amount, overrides.ColorBleedAmount, fadeIn);
                componentTypes.Add(typeof(WorkbenchColorBleed));
            }
            
            // Pixelate
            if (overrides.PixelateEnabled)
            {
                var pixelate = GetOrAddComponent<WorkbenchPixelate>();
                pixelate.enable.Override(true);
                // Block size is an integer parameter, so it goes through the int capture and the
                // int lookup table on fade-out.
                CaptureAndTweenInt(effect, "pixelate.blockSize", pixelate.blockSize, overrides.PixelateBlockSize, fadeIn);
                componentTypes.Add(typeof(WorkbenchPixelate));
            }
            
            // Dithering
            if (overrides.DitheringEnabled)
            {
                var dithering = GetOrAddComponent<WorkbenchDithering>();
                dithering.enable.Override(true);
                CaptureAndTweenFloat(effect, "dithering.levels", dithering.levels, overrides.DitheringLevels, fadeIn);
                componentTypes.Add(typeof(WorkbenchDithering));
            }
            
            // Halftone
            if (overrides.HalftoneEnabled)
            {
                var halftone = GetOrAddComponent<WorkbenchHalftone>();
                halftone.enable.Override(true);
                CaptureAndTweenFloat(effect, "halftone.dotSize", halftone.dotSize, overrides.HalftoneSize, fadeIn);
                componentTypes.Add(typeof(WorkbenchHalftone));
            }
            
            // Kuwahara
            if (overrides.KuwaharaEnabled)
            {
                var kuwahara = GetOrAddComponent<WorkbenchKuwahara>();
                kuwahara.enable.Override(true);
                // The radius is an integer parameter as well, restored through the int lookup like
                // pixelate.
                CaptureAndTweenInt(effect, "kuwahara.radius", kuwahara.radius, overrides.KuwaharaRadius, fadeIn);
                componentTypes.Add(typeof(WorkbenchKuwahara));
            }
            
            // OilPaint
            if (overrides.OilPaintEnabled)
            {
                var oilPaint = GetOrAddComponent<WorkbenchOilPaint>();
                oilPaint.enable.Override(true);
                CaptureAndTweenFloat(effect, "oilpaint.radius", oilPaint.radius, overrides.OilPaintRadius, fadeIn);
                componentTypes.Add(typeof(WorkbenchOilPaint));
            }
            
            // Watercolor
            if (overrides.WatercolorEnabled)
            {
                var watercolor = GetOrAddComponent<WorkbenchWatercolor>();
                watercolor.enable.Override(true);
                CaptureAndTweenFloat(effect, "watercolor.bleed", watercolor.bleed, overrides.WatercolorBleed, fadeIn);
                componentTypes.Add(typeof(WorkbenchWatercolor));
            }
            
            // Fog
            if (overrides.FogEnabled)
            {
                var fog = GetOrAddComponent<WorkbenchFog>();
                fog.enable.Override(true);
                CaptureAndTweenFloat(effect, "fog.density", fog.density, overrides.FogDensity, fadeIn);
                CaptureAndTweenFloat(effect, "fog.startDistance", fog.startDistance, overrides.FogStart, fadeIn);
                CaptureAndTweenFloat(effect, "fog.endDistance", fog.endDistance, overrides.FogEnd, fadeIn);
                // Fog captures three floats and a color; each of the four keys is faded or handed
                // over independently at removal.
                CaptureAndTweenColor(effect, "fog.color", fog.color, overrides.FogColor, fadeIn);
                componentTypes.Add(typeof(WorkbenchFog));
            }
            
            // DepthOfField
            if (overrides.DepthOfFieldEnabled)
            {
                var dof = GetOrAddComponent<WorkbenchDepthOfField>();
                dof.enable.Override(true);
                CaptureAndTweenFloat(effect, "dof.focusDistance", dof.focusDistance, overrides.DoFFocusDistance, fadeIn);
                CaptureAndTweenFloat(effect, "dof.focusRange", dof.focusRange, overrides.DoFFocusRange, fadeIn);
                CaptureAndTweenFloat(effect, "dof.blurAmount", dof.blurAmount, overrides.DoFBlurAmount, fadeIn);
                componentTypes.Add(typeof(WorkbenchDepthOfField));
            }
            
            // EdgeDetection
            if (overrides.EdgeDetectionEnabled)
            {
                var edge = GetOrAddComponent<WorkbenchEdgeDetection>();
                edge.enable.Override(true);
                CaptureAndTweenFloat(effect, "edge.threshold", edge.threshold, overrides.EdgeThreshold, fadeIn);
                CaptureAndTweenColor(effect, "edge.edgeColor", edge.edgeColor, overrides.EdgeColor, fadeIn);
                componentTypes.Add(typeof(WorkbenchEdgeDetection));
            }
            
            // Sharpen
            if (overrides.SharpenEnabled)
            {
                var sharpen = GetOrAddComponent<WorkbenchSharpen>();
                sharpen.enable.Override(true);
                CaptureAndTweenFloat(effect, "sharpen.strength", sharpen.strength, overrides.SharpenStrength, fadeIn);
                componentTypes.Add(typeof(WorkbenchSharpen));
            }
            
            // FXAA
            if (overrides.FXAAEnabled)
            {
                // FXAA has no tweened parameters and so no baselines. Ending the effect only
                // removes the component, once no other effect lists it.
                var fxaa = GetOrAddComponent<WorkbenchFXAA>();
                fxaa.enable.Override(true);
                componentTypes.Add(typeof(WorkbenchFXAA));
            }
            
            // ToneMapping
            if (overrides.ToneMappingEnabled)
            {
                var toneMapping = GetOrAddComponent<WorkbenchToneMapping>();
                toneMapping.enable.Override(true);
                // The mode is set directly from a cast of the config value and has no baseline, so
                // fade-out leaves it unchanged until the component is removed.
                toneMapping.mode.Override((WorkbenchToneMapping.Mode)overrides.ToneMappingMode);
                CaptureAndTweenFloat(effect, "tonemapping.exposure", toneMapping.exposure, overrides.ToneMappingExposure, fadeIn);
                componentTypes.Add(typeof(WorkbenchToneMapping));
            }
            
            // Track components for this effect for cleanup
            if (componentTypes.Count > 0)
            {
                // Only effects that enabled at least one component get an entry. CleanupEffect
                // uses these lists to decide which components may leave the profile.
                _effectComponents[effect.Id] = componentTypes;
            }
        }
        
        /// <summary>
        /// Apply screen shake effect using DOTween on the camera transform.
        /// </summary>
        private void ApplyScreenShake(VisualOverrides overrides, float durationSeconds, ActiveGameplayEffect effect)
        {
            // Shake moves the camera transform directly rather than going through the volume.
            var camTransform = _mainCamera.transform;
            
            // Position shake
            if (overrides.ShakePosition)
            {
                // Shakes for the whole effect with snapping off and the fade-out flag on, so the
                // motion eases down near its end.
                var positionTween = camTransform
                    .DOShakePosition(durationSeconds, overrides.ShakeIntensity, overrides.ShakeVibrato, 
                        overrides.ShakeRandomness, false, true, ShakeRandomnessMode.Full)
                    .OnComplete(() => camTransform.localPosition = _cameraOriginalPosition);
                // Tracked so RemoveEffect and OnDestroy can kill it. Its completion callback
                // returns the camera to the pose captured at initialization.
                effect.ActiveTweens.Add(positionTween);
            }
            
            // Rotation shake (subtle rotation for more impact)
            if (overrides.ShakeRotation)
            {
                // Rotation reuses the intensity scaled by 5. For example, a ShakeIntensity of 0.2
                // gives a rotation strength of 1 degree.
                var rotationTween = camTransform
                    .DOShakeRotation(durationSeconds, overrides.ShakeIntensity * 5f, overrides.ShakeVibrato,
                        overrides.ShakeRandomness, true, ShakeRandomnessMode.Full)
                    .OnComplete(() => camTransform.localRotation = _cameraOriginalRotation);
                // Kept with the position tween; RemoveEffect resets both position and rotation
                // once these are killed.
                effect.ActiveTweens.Add(rotationTween);
            }
        }

        /// <summary>
        /// Capture baseline value and tween a float parameter.
        /// </summary>
        private void CaptureAndTweenFloat(ActiveGameplayEffect effect, string key, FloatParameter param, float target, float duration)
        {
            // Capture baseline
            effect.FloatBaselines[key] = param.value;
            
            // Override the parameter
            param.Override(param.value);
            
            // The earlier Override with the unchanged value turns the override state on before any
            // tween frame runs. A zero or negative fade-in sets the target at once and leaves
            // nothing to track.
            if (duration > 0)
            {
                // The getter reads the live value each step, so the tween starts from whatever the
                // parameter holds when it begins.
                var tween = DOTween.To(
                    () => param.value,
                    x => param.Override(x),
                    target,
                    duration
                );
                effect.ActiveTweens.Add(tween);
            }
            else
            {
                param.Override(target);
            }
        }
        
        /// <summary>
        /// Capture baseline value and tween a float parameter (clamped).
        /// </summary>
        private void CaptureAndTweenFloat(ActiveGameplayEffect effect, string key, ClampedFloatParameter param, float target, float duration)
        {
            // Capture baseline
            effect.FloatBaselines[key] = param.value;
            
            // Override the parameter
            param.Override(param.value);
            
            // Same steps as the FloatParameter overload, for clamped floats. Each value set
            // through Override is kept within the parameter's range.
            if (duration > 0)
            {
                var tween = DOTween.To(
                    () => param.value,
                    x => param.Override(x),
                    target,
                    duration
                );
                effect.ActiveTweens.Add(tween);
            }
            else
            {
                param.Override(target);
            }
        }
        
        /// <summary>
        /// Capture baseline value and tween a color parameter.
        /// </summary>
        private void CaptureAndTweenColor(ActiveGameplayEffect effect, string key, ColorParameter param, Color target, float duration)
        {
            // Capture baseline
            effect.ColorBaselines[key] = param.value;
            
            // Override the parameter
            param.Override(param.value);
            
            // Same capture-then-tween steps as the float overloads, with the baseline stored in
            // ColorBaselines.
            if (duration > 0)
            {
                var tween = DOTween.To(
                    () => param.value,
                    x => param.Override(x),
                    target,
                    duration
                );
                effect.ActiveTweens.Add(tween);
            }
            else
            {
                param.Override(target);
            }
        }
        
        /// <summary>
        /// Capture baseline value and tween an int parameter.
        /// </summary>
        private void CaptureAndTweenInt(ActiveGameplayEffect effect, string key, ClampedIntParameter param, int target, float duration)
        {
            // Capture baseline
            effect.IntBaselines[key] = param.value;
            
            // Override the parameter
            param.Override(param.value);
            
            if (duration > 0)
            {
                // The setter takes an int, so a value tweening from 1 to 8 moves through whole
                // numbers only.
                var tween = DOTween.To(
                    () => param.value,
                    x => param.Override(x),
                    target,
                    duration
                );
                effect.ActiveTweens.Add(tween);
            }
            else
            {
                param.Override(target);
            }
        }
        
        /// <summary>
        /// Get or add a volume component of the specified type to the runtime profile.
        /// </summary>
        private T GetOrAddComponent<T>() where T : VolumeComponent
        {
            // At most one component of each type lives in the profile, so overlapping effects
            // share and reuse it.
            if (!_runtimeProfile.TryGet<T>(out var component))
            {
                component = _runtimeProfile.Add<T>();
            }
            return component;
        }

        /// <summary>
        /// Starts removal: kills this effect's tweens, restores the camera, drops its tempo
        /// modifiers and begins the visual fade-out. The record stays in _activeEffects until
        /// CleanupEffect runs after the fade.
        /// </summary>
        public void RemoveEffect(string effectId)
        {
            // Unknown ids and effects already fading out are ignored. Update finds an expired
            // effect on every frame until cleanup, and this check keeps it from restarting the
            // removal.
            if (!_activeEffects.TryGetValue(effectId, out var effect) || effect.IsRemoving)
                return;

            effect.IsRemoving = true;

            // Kill active tweens immediately
            foreach (var tween in effect.ActiveTweens)
            {
                // Kill(false) skips completion callbacks, so the shake tweens do not reset the
                // camera themselves; the reset below does that.
                tween?.Kill(false);
            }
            // Cleared so that afterwards the list holds only the fade-out tweens that
            // FadeOutVisuals adds.
            effect.ActiveTweens.Clear();
            
            // Reset camera shake transform
            if (effect.Config.Visuals?.ShakeEnabled == true && _mainCamera != null)
            {
                // Runs for any effect with shake enabled, whether or not its shake tween had
                // already finished.
                _mainCamera.transform.localPosition = _cameraOriginalPosition;
                _mainCamera.transform.localRotation = _cameraOriginalRotation;
            }

            // Remove modifiers
            if (_conductor != null)
            {
                foreach (string modifierId in effect.ModifierIds)
                {
                    // Each id recorded in ApplyEffect is handed back to the conductor.
                    _conductor.RemoveModifier(modifierId);
                }
            }

            // Fade out visuals - restore baselines via tweens
            FadeOutVisuals(effect);
        }

        /// <summary>
        /// Fade out visual effects by tweening back to baseline values.
        /// </summary>
        private void FadeOutVisuals(ActiveGameplayEffect effect)
        {
            // FadeOut is converted to seconds, or 0.2 s without a conductor. Every fade tween
            // below uses this same duration.
            float fadeOut = _conductor?.ToSeconds(effect.Config.FadeOut) ?? 0.2f;
            var tweens = new List<Tween>();
            
            // Fade out float parameters
            foreach (var kvp in effect.FloatBaselines)
            {
                string key = kvp.Key;
                float baseline = kvp.Value;

                // A later effect on the same key keeps its value and fades back to this baseline
                // when it ends.
                if (FindNextHolder(effect, key) is { } next)
                {
                    // Example: A raised vignette intensity from 0 to 0.5, then B captured 0.5 and
                    // raised it to 0.8. Removing A hands 0 to B and leaves the value at 0.8, and
                    // removing B later fades to 0. If B is removed first, no later holder exists
                    // and it fades to 0.5, A's value.
                    next.FloatBaselines[key] = baseline;
                    continue;
                }
                
                // Find the parameter by key type
                var param = GetFloatParameterByKey(key);
                // Null when the component has already left the profile or the key does not
                // resolve, and that key is then skipped without a tween.
                if (param != null)
                {
                    // Starts from the live value, which may still be partway through a killed
                    // fade-in.
                    var tween = DOTween.To(
                        () => param.value,
                        x => param.Override(x),
                        baseline,
                        fadeOut
                    );
                    tweens.Add(tween);
                }
            }
            
            // Fade out color parameters
            foreach (var kvp in effect.ColorBaselines)
            {
                string key = kvp.Key;
                Color baseline = kvp.Value;

                // A later effect on the same key keeps its value and fades back to this baseline
                // when it ends.
                if (FindNextHolder(effect, key) is { } next)
                {
                    next.ColorBaselines[key] = baseline;
                    continue;
                }
                
                var param = GetColorParameterByKey(key);
                if (param != null)
                {
                    var tween = DOTween.To(
                        () => param.value,
                        x => param.Override(x),
                        baseline,
                        fadeOut
                    );
                    tweens.Add(tween);
                }
            }
            
            // Fade out int parameters
            foreach (var kvp in effect.IntBaselines)
            {
                string key = kvp.Key;
                int baseline = kvp.Value;

                // A later effect on the same key keeps its value and fades back to this baseline
                // when it ends.
                if (FindNextHolder(effect, key) is { } next)
                {
                    next.IntBaselines[key] = baseline;
                    continue;
                }
                
                var param = GetIntParameterByKey(key);
                if (param != null)
                {
                    var tween = DOTween.To(
                        () => param.value,
                        x => param.Override(x),
                        baseline,
                        fadeOut
                    );
                    tweens.Add(tween);
                }
            }

            // Tracked so OnDestroy can kill them too
            effect.ActiveTweens.AddRange(tweens);

            // When all fade-outs complete, remove visual overrides
            if (tweens.Count > 0)
            {
                // All fade tweens share one duration, so the first one's completion stands for the
                // whole group, and cleanup runs from that callback.
                tweens[0].OnComplete(() => CleanupEffect(effect));
            }
            else
            {
                // Nothing needs fading, for instance when every key was handed to later effects or
                // only FXAA was enabled. Cleanup then runs at once, inside this call.
                CleanupEffect(effect);
            }
        }

        /// <summary>
        /// The earliest effect applied after this one that still holds the key and is not
        /// fading out. Its baseline is this effect's value, so it takes this one's baseline over.
        /// </summary>
        private ActiveGameplayEffect FindNextHolder(ActiveGameplayEffect effect, string key)
        {
            // Keeps the smallest Order greater than the removed effect's, among effects not being
            // removed that hold the key in any of their three baseline dictionaries. Example: with
            // the removed effect at Order 2 and holders at 3 and 5, the one at 3 is returned.
            ActiveGameplayEffect next = null;
            foreach (var other in _activeEffects.Values)
            {
                if (!other.IsRemoving && other.Order > effect.Order && (next == null || other.Order < next.Order)
                    && (other.FloatBaselines.ContainsKey(key) || other.ColorBaselines.ContainsKey(key) || other.IntBaselines.ContainsKey(key)))
                {
                    next = other;
                }
            }
            // Null when no later effect holds the key, and the caller then fades the parameter
            // itself.
            return next;
        }

        /// <summary>
        /// Final cleanup after fade-out: remove volume components and fire event.
        /// </summary>
        private void CleanupEffect(ActiveGameplayEffect effect)
        {
            // Remove components we added for this effect
            if (_effectComponents.TryGetValue(effect.Id, out var componentTypes))
            {
                // Each type this effect added is checked against every other entry. Effects still
                // fading out keep their entries until their own cleanup, so they count as users
                // too.
                foreach (var componentType in componentTypes)
                {
                    // Check if no other effects use this component type
                    bool stillInUse = false;
                    foreach (var kvp in _effectComponents)
                    {
                        if (kvp.Key != effect.Id && kvp.Value.Contains(componentType))
                        {
                            stillInUse = true;
                            break;
                        }
                    }
                    
                    if (!stillInUse)
                    {
                        // Removed only when no other entry lists the type, so a shared component
                        // stays while any effect still relies on it.
                        _runtimeProfile.Remove(componentType);
                    }
                }
                // Dropped after the loop, so the in-use check above never matches this effect's
                // own list.
                _effectComponents.Remove(effect.Id);
            }

            // From here on HasEffect returns false for this id.
            _activeEffects.Remove(effect.Id);
            OnEffectRemoved?.Invoke(effect.Config);
        }
        
        /// <summary>
        /// Get a float parameter by its key (e.g., "vignette.intensity").
        /// </summary>
        private FloatParameter GetFloatParameterByKey(string key)
        {
            // Keys must be exactly "component.field"; any other shape yields null.
            string[] parts = key.Split('.');
            if (parts.Length != 2) return null;
            
            // The prefix selects the component type and the field part is resolved by reflection.
            // ClampedFloatParameter derives from FloatParameter, so clamped fields also resolve
            // here.
            return parts[0] switch
            {
                "vignette" => GetParamFromComponent<WorkbenchVignette, FloatParameter>(parts[1]),
                "letterbox" => GetParamFromComponent<WorkbenchLetterbox, FloatParameter>(parts[1]),
                "border" => GetParamFromComponent<WorkbenchBorder, FloatParameter>(parts[1]),
                "colortint" => GetParamFromComponent<WorkbenchColorTint, FloatParameter>(parts[1]),
                "saturation" => GetParamFromComponent<WorkbenchSaturation, FloatParameter>(parts[1]),
                "contrast" => GetParamFromComponent<WorkbenchContrast, FloatParameter>(parts[1]),
                "sepia" => GetParamFromComponent<WorkbenchSepia, FloatParameter>(parts[1]),
                "posterize" => GetParamFromComponent<WorkbenchPosterize, FloatParameter>(parts[1]),
                "bloom" => GetParamFromComponent<WorkbenchBloom, FloatParameter>(parts[1]),
                "chromatic" => GetParamFromComponent<WorkbenchChromaticAberration, FloatParameter>(parts[1]),
                "glitch" => GetParamFromComponent<WorkbenchGlitchBlock, FloatParameter>(parts[1]),
                "wave" => GetParamFromComponent<WorkbenchWaveDistortion, FloatParameter>(parts[1]),
                "barrel" => GetParamFromComponent<WorkbenchBarrelDistortion, FloatParameter>(parts[1]),
                "scanlines" => GetParamFromComponent<WorkbenchScanlines, FloatParameter>(parts[1]),
                "staticnoise" => GetParamFromComponent<WorkbenchStaticNoise, FloatParameter>(parts[1]),
                "tracking" => GetParamFromComponent<WorkbenchTrackingDistortion, FloatParameter>(parts[1]),
                "colorbleed" => GetParamFromComponent<WorkbenchColorBleed, FloatParameter>(parts[1]),
                "dithering" => GetParamFromComponent<WorkbenchDithering, FloatParameter>(parts[1]),
                "halftone" => GetParamFromComponent<WorkbenchHalftone, FloatParameter>(parts[1]),
                "oilpaint" => GetParamFromComponent<WorkbenchOilPaint, FloatParameter>(parts[1]),
                "watercolor" => GetParamFromComponent<WorkbenchWatercolor, FloatParameter>(parts[1]),
                "fog" => GetParamFromComponent<WorkbenchFog, FloatParameter>(parts[1]),
                "dof" => GetParamFromComponent<WorkbenchDepthOfField, FloatParameter>(parts[1]),
                "edge" => GetParamFromComponent<WorkbenchEdgeDetection, FloatParameter>(parts[1]),
                "sharpen" => GetParamFromComponent<WorkbenchSharpen, FloatParameter>(parts[1]),
                "tonemapping" => GetParamFromComponent<WorkbenchToneMapping, FloatParameter>(parts[1]),
                _ => null
            };
        }
        
        /// <summary>
        /// Get a color parameter by its key.
        /// </summary>
        private ColorParameter GetColorParameterByKey(string key)
        {
            // Lists only the components that capture a color in ApplyVisualOverrides.
            string[] parts = key.Split('.');
            if (parts.Length != 2) return null;
            
            return parts[0] switch
            {
                "border" => GetParamFromComponent<WorkbenchBorder, ColorParameter>(parts[1]),
                "colortint" => GetParamFromComponent<WorkbenchColorTint, ColorParameter>(parts[1]),
                "fog" => GetParamFromComponent<WorkbenchFog, ColorParameter>(parts[1]),
                "edge" => GetParamFromComponent<WorkbenchEdgeDetection, ColorParameter>(parts[1]),
                _ => null
            };
        }
        
        /// <summary>
        /// Get an int parameter by its key.
        /// </summary>
        private ClampedIntParameter GetIntParameterByKey(string key)
        {
            // Lists only the components that capture an int in ApplyVisualOverrides.
            string[] parts = key.Split('.');
            if (parts.Length != 2) return null;
            
            return parts[0] switch
            {
                "pixelate" => GetParamFromComponent<WorkbenchPixelate, ClampedIntParameter>(parts[1]),
                "kuwahara" => GetParamFromComponent<WorkbenchKuwahara, ClampedIntParameter>(parts[1]),
                _ => null
            };
        }
        
        /// <summary>
        /// Generic helper to get a parameter from a volume component.
        /// </summary>
        private TParam GetParamFromComponent<TComponent, TParam>(string fieldName) 
            where TComponent : VolumeComponent 
            where TParam : class
        {
            // Null when the component is no longer in the profile.
            if (!_runtimeProfile.TryGet<TComponent>(out var component))
                return null;
            
            // GetField with no binding flags finds only public fields, and the as-cast yields null
            // when the field's type is not TParam.
            var field = typeof(TComponent).GetField(fieldName);
            return field?.GetValue(component) as TParam;
        }

        public void RemoveEffectsBySource(string sourceId)
        {
            // Ids are gathered first because RemoveEffect can reach CleanupEffect synchronously,
            // which removes from _activeEffects while it would otherwise be enumerated.
            var toRemove = new List<string>();
            
            foreach (var kvp in _activeEffects)
            {
                // Compares against the config's EffectId, not the generated id, so every instance
                // applied from that config is removed.
                if (kvp.Value.Config.EffectId == sourceId)
                {
                    toRemove.Add(kvp.Key);
                }
            }
            
            foreach (string id in toRemove)
            {
                RemoveEffect(id);
            }
        }

        /// <summary>
        /// True from ApplyEffect until CleanupEffect, so it includes the fade-out period.
        /// </summary>
        public bool HasEffect(string effectId)
        {
            return _activeEffects.ContainsKey(effectId);
        }

        private void Update()
        {
            // Without a conductor there is no beat clock, so effects end only through explicit
            // removal.
            if (_conductor == null) return;

            // Read once so every effect in this frame is judged against the same beat.
            float totalBeats = _conductor.TotalBeats;
            var toRemove = new List<string>();

            // Check for expired effects
            foreach (var kvp in _activeEffects)
            {
                var effect = kvp.Value;
                // Example: an effect that started at beat 16 and lasts 8 beats is removed on the
                // first frame where TotalBeats reaches 24. Effects that are already fading still
                // match, but RemoveEffect ignores them.
                if (!effect.Config.Permanent && 
                    totalBeats >= effect.StartBeat + effect.DurationBeats)
                {
                    toRemove.Add(kvp.Key);
                }
            }

            // Removal runs after the scan, since cleanup may remove entries from _activeEffects
            // synchronously.
            foreach (string id in toRemove)
            {
                RemoveEffect(id);
            }
        }

        /// <summary>
        /// Kills every tracked tween without callbacks, so no cleanup or camera reset runs against
        /// destroyed objects, then destroys the runtime profile.
        /// </summary>
        private void OnDestroy()
        {
            // Kill all active tweens to prevent operations on destroyed objects
            foreach (var effect in _activeEffects.Values)
            {
                // The fade-in, shake and fade-out tweens are all held in ActiveTweens.
                foreach (var tween in effect.ActiveTweens)
                {
                    tween?.Kill(false);
                }
            }
            
            if (_runtimeProfile != null)
            {
                // The profile was created with CreateInstance in InitializeAsync, so it is
                // destroyed here together with the service.
                Destroy(_runtimeProfile);
            }
        }
        
        /// <summary>
        /// Active effect tracking with baselines for restoration after effect expires.
        /// </summary>
        private class ActiveGameplayEffect
        {
            /// <summary>
            /// Generated id, also used as the key in _activeEffects and _effectComponents.
            /// </summary>
            public string Id;
            /// <summary>
            /// Grows with each effect applied, so overlapping effects know which came later.
            /// </summary>
            public int Order;
            /// <summary>
            /// The source config; its EffectId drives RemoveEffectsBySource and its FadeOut sets
            /// the fade length.
            /// </summary>
            public GameplayEffectConfig Config;
            /// <summary>
            /// Conductor beat at application time, or 0 without a conductor.
            /// </summary>
            public float StartBeat;
            public float DurationBeats;
            /// <summary>
            /// Set at the start of RemoveEffect. It blocks repeated removal and leaves this effect
            /// out of FindNextHolder.
            /// </summary>
            public bool IsRemoving;
            /// <summary>
            /// Conductor ids of this effect's tempo modifiers, removed with it.
            /// </summary>
            public List<string> ModifierIds = new();
            
            // Baseline values for restoration
            public Dictionary<string, float> FloatBaselines = new();
            /// <summary>
            /// Value each parameter held just before this effect first overrode it, keyed like
            /// "fog.color". An earlier effect's removal may replace an entry through
            /// FindNextHolder.
            /// </summary>
            public Dictionary<string, Color> ColorBaselines = new();
            /// <summary>
            /// Integer baselines for the pixelate and kuwahara parameters, handled the same way as
            /// the float and color ones.
            /// </summary>
            public Dictionary<string, int> IntBaselines = new();
            
            // Active tweens for smooth transitions
            public List<Tween> ActiveTweens = new();
        }
    }
}

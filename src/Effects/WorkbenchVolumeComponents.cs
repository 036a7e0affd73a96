// Workbench post-process volume components that EffectsService adds and tweens: data only, nothing renders them.
using UnityEngine;
using UnityEngine.Rendering;

namespace _Project.Code.Gameplay.Effects
{
    /// <summary>
    /// Every Workbench component derives from this class, so each one carries the enable switch.
    /// Being a VolumeComponent, its public parameter fields are the values a volume profile holds
    /// and blends.
    /// </summary>
    public abstract class WorkbenchVolumeComponent : VolumeComponent
    {
        /// <summary>
        /// The switch starts false on every component, so adding a component to a profile does not
        /// on its own mark it as enabled.
        /// </summary>
        public BoolParameter enable = new BoolParameter(false);
    }

    public class WorkbenchVignette : WorkbenchVolumeComponent
    {
        /// <summary>
        /// Each parameter is built with only a value. Its override flag therefore starts off, which
        /// is the library default, and it joins blending only once it is overridden.
        /// </summary>
        public FloatParameter intensity = new FloatParameter(0f);
        public FloatParameter softness = new FloatParameter(0.5f);
    }

    public class WorkbenchLetterbox : WorkbenchVolumeComponent
    {
        /// <summary>
        /// The aspect starts at 0.
        /// </summary>
        public FloatParameter aspect = new FloatParameter(0f);
    }

    public class WorkbenchBorder : WorkbenchVolumeComponent
    {
        public FloatParameter width = new FloatParameter(0f);
        public ColorParameter color = new ColorParameter(Color.black);
    }

    public class WorkbenchColorTint : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
        public ColorParameter tint = new ColorParameter(Color.white);
    }

    public class WorkbenchSaturation : WorkbenchVolumeComponent
    {
        /// <summary>
        /// Saturation and contrast start at 1, while most intensities and amounts in this file
        /// start at 0.
        /// </summary>
        public FloatParameter saturation = new FloatParameter(1f);
    }

    public class WorkbenchContrast : WorkbenchVolumeComponent
    {
        public FloatParameter contrast = new FloatParameter(1f);
    }

    public class WorkbenchSepia : WorkbenchVolumeComponent
    {
        public FloatParameter strength = new FloatParameter(0f);
    }

    public class WorkbenchPosterize : WorkbenchVolumeComponent
    {
        /// <summary>
        /// Posterize levels start at 32, the same as the dithering levels further down.
        /// </summary>
        public FloatParameter levels = new FloatParameter(32f);
    }

    public class WorkbenchBloom : WorkbenchVolumeComponent
    {
        public FloatParameter threshold = new FloatParameter(1f);
        /// <summary>
        /// The bloom threshold and radius start at 1 and its intensity at 0. As FloatParameters
        /// they have no clamp, so any float can be set.
        /// </summary>
        public FloatParameter intensity = new FloatParameter(0f);
        public FloatParameter radius = new FloatParameter(1f);
    }

    public class WorkbenchChromaticAberration : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
    }

    public class WorkbenchGlitchBlock : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
        public FloatParameter blockSize = new FloatParameter(1f);
    }

    public class WorkbenchWaveDistortion : WorkbenchVolumeComponent
    {
        public FloatParameter amplitude = new FloatParameter(0f);
        /// <summary>
        /// The amplitude, frequency and speed of the wave all start at 0.
        /// </summary>
        public FloatParameter frequency = new FloatParameter(0f);
        public FloatParameter speed = new FloatParameter(0f);
    }

    public class WorkbenchBarrelDistortion : WorkbenchVolumeComponent
    {
        public FloatParameter strength = new FloatParameter(0f);
    }

    public class WorkbenchScanlines : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
        public FloatParameter frequency = new FloatParameter(0f);
    }

    public class WorkbenchStaticNoise : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
    }

    public class WorkbenchTrackingDistortion : WorkbenchVolumeComponent
    {
        public FloatParameter intensity = new FloatParameter(0f);
    }

    public class WorkbenchColorBleed : WorkbenchVolumeComponent
    {
        public FloatParameter amount = new FloatParameter(0f);
    }

    public class WorkbenchPixelate : WorkbenchVolumeComponent
    {
        /// <summary>
        /// The block size is clamped to the range 1 to 64 and starts at 1, so a tween toward 0
        /// stops at 1 and a tween toward 100 stops at 64.
        /// </summary>
        public ClampedIntParameter blockSize = new ClampedIntParameter(1, 1, 64);
    }

    public class WorkbenchDithering : WorkbenchVolumeComponent
    {
        public FloatParameter levels = new FloatParameter(32f);
    }

    public class WorkbenchHalftone : WorkbenchVolumeComponent
    {
        public FloatParameter dotSize = new FloatParameter(1f);
    }

    public class WorkbenchKuwahara : WorkbenchVolumeComponent
    {
        /// <summary>
        /// The radius is clamped to the range 1 to 10 and starts at 1.
        /// </summary>
        public ClampedIntParameter radius = new ClampedIntParameter(1, 1, 10);
    }

    public class WorkbenchOilPaint : WorkbenchVolumeComponent
    {
        public FloatParameter radius = new FloatParameter(1f);
    }

    public class WorkbenchWatercolor : WorkbenchVolumeComponent
    {
        public FloatParameter bleed = new FloatParameter(1f);
    }

    public class WorkbenchFog : WorkbenchVolumeComponent
    {
        public FloatParameter density = new FloatParameter(0f);
        public FloatParameter startDistance = new FloatParameter(0f);
        public FloatParameter endDistance = new FloatParameter(0f);
        /// <summary>
        /// The fog colour starts white, and its density and both distances start at 0.
        /// </summary>
        public ColorParameter color = new ColorParameter(Color.white);
    }

    public class WorkbenchDepthOfField : WorkbenchVolumeComponent
    {
        public FloatParameter focusDistance = new FloatParameter(0f);
        public FloatParameter focusRange = new FloatParameter(0f);
        public FloatParameter blurAmount = new FloatParameter(0f);
    }

    public class WorkbenchEdgeDetection : WorkbenchVolumeComponent
    {
        public FloatParameter threshold = new FloatParameter(0f);
        public ColorParameter edgeColor = new ColorParameter(Color.black);
    }

    public class WorkbenchSharpen : WorkbenchVolumeComponent
    {
        public FloatParameter strength = new FloatParameter(0f);
    }

    /// <summary>
    /// FXAA adds no parameters; it has only the inherited enable switch.
    /// </summary>
    public class WorkbenchFXAA : WorkbenchVolumeComponent
    {
    }

    public class WorkbenchToneMapping : WorkbenchVolumeComponent
    {
        /// <summary>
        /// Mode is the only enum parameter in this file, and it starts at None.
        /// </summary>
        public enum Mode { None, Neutral, ACES }

        /// <summary>
        /// A generic VolumeParameter is used here because there is no typed parameter class for a
        /// custom enum.
        /// </summary>
        public VolumeParameter<Mode> mode = new VolumeParameter<Mode>(Mode.None);
        public FloatParameter exposure = new FloatParameter(1f);
    }
}

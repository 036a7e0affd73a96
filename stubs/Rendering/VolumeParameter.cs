// Stand-in for URP's volume parameters: a value that the effects override.
using System;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        private T _value;

        public VolumeParameter(T value) => _value = value;

        public virtual T value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>Sets the value.</summary>
        public void Override(T x) => value = x;
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value) : base(value) { }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value = 0f) : base(value) { }
    }

    /// <summary>Named by EffectsService's clamped overload; no volume component here has one.</summary>
    public class ClampedFloatParameter : FloatParameter
    {
    }

    /// <summary>An int kept within [min, max].</summary>
    public class ClampedIntParameter : VolumeParameter<int>
    {
        public readonly int min;
        public readonly int max;

        public ClampedIntParameter(int value, int min, int max) : base(value)
        {
            this.min = min;
            this.max = max;
        }

        public override int value
        {
            get => base.value;
            set => base.value = Math.Clamp(value, min, max);
        }
    }

    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
    }
}

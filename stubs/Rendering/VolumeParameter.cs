// Stand-in for URP's volume parameters: a value and whether it overrides the lower-priority volumes.
using System;

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        private T _value;

        public VolumeParameter(T value, bool overrideState = false)
        {
            _value = value;
            this.overrideState = overrideState;
        }

        public bool overrideState { get; set; }

        public virtual T value
        {
            get => _value;
            set => _value = value;
        }

        /// <summary>Sets the value and marks it as overriding.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class BoolParameter : VolumeParameter<bool>
    {
        public BoolParameter(bool value, bool overrideState = false) : base(value, overrideState) { }
    }

    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value, bool overrideState = false) : base(value, overrideState) { }
    }

    /// <summary>A float kept within [min, max].</summary>
    public class ClampedFloatParameter : FloatParameter
    {
        public readonly float min;
        public readonly float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value
        {
            get => base.value;
            set => base.value = Math.Clamp(value, min, max);
        }
    }

    /// <summary>An int kept within [min, max].</summary>
    public class ClampedIntParameter : VolumeParameter<int>
    {
        public readonly int min;
        public readonly int max;

        public ClampedIntParameter(int value, int min, int max, bool overrideState = false) : base(value, overrideState)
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
        public ColorParameter(Color value, bool overrideState = false) : base(value, overrideState) { }
    }
}

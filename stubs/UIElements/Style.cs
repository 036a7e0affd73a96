// Stand-in for UI Toolkit's inline style, resolved style and style value types, plus UnityEngine.TextAnchor.
namespace UnityEngine.UIElements
{
    /// <summary>An element's inline style: the properties the game writes.</summary>
    public sealed class InlineStyle
    {
        public StyleEnum<DisplayStyle> display;
        public StyleFloat opacity, flexGrow;
        public StyleTranslate translate;
        public StyleScale scale;
        public StyleBackground backgroundImage;
        public StyleColor backgroundColor, color, unityBackgroundImageTintColor;
        public StyleLength left, top, fontSize, marginBottom, paddingTop, paddingBottom, paddingLeft, paddingRight;
        public StyleEnum<Justify> justifyContent;
        public StyleEnum<Align> alignItems;
        public StyleEnum<WhiteSpace> whiteSpace;
        public StyleEnum<TextAnchor> unityTextAlign;
    }

    /// <summary>The computed values the game reads; with no stylesheets they come from the inline style.</summary>
    public sealed class ResolvedStyle
    {
        private readonly InlineStyle _style;

        internal ResolvedStyle(InlineStyle style)
        {
            _style = style;
        }

        public Color backgroundColor => _style.backgroundColor.value;
        /// <summary>
        /// This returns the inline value as written, while in UI Toolkit resolvedStyle.left is the
        /// laid-out position, known only after a layout pass.
        /// </summary>
        public float left => _style.left.value.value;
        public float top => _style.top.value.value;
    }

    /// <summary>None: explicitly nothing.</summary>
    public enum StyleKeyword { None }

    public enum DisplayStyle { Flex, None }

    public enum Justify { Center }

    public enum Align { Center }

    public enum WhiteSpace { Normal }

    /// <summary>
    /// Only StyleBackground converts from StyleKeyword here; in UI Toolkit every style value also
    /// takes keywords such as StyleKeyword.Null, which clears the inline value and is not in this
    /// enum.
    /// </summary>
    public struct StyleFloat
    {
        public float value;

        public static implicit operator StyleFloat(float v) => new StyleFloat { value = v };
    }

    public struct StyleColor
    {
        public Color value;

        public static implicit operator StyleColor(Color v) => new StyleColor { value = v };
    }

    public struct StyleEnum<T> where T : struct
    {
        public T value;

        public static implicit operator StyleEnum<T>(T v) => new StyleEnum<T> { value = v };
    }

    public struct Length
    {
        public float value;

        public Length(float value)
        {
            this.value = value;
        }

        /// <summary>The unit is not kept: nothing here lays elements out.</summary>
        public static Length Percent(float value) => new Length(value);

        public static implicit operator Length(float v) => new Length(v);
    }

    public struct StyleLength
    {
        public Length value;

        public static implicit operator StyleLength(float v) => new StyleLength { value = v };
    }

    public struct Background
    {
        public Sprite sprite;
    }

    public struct StyleBackground
    {
        public Background value;

        public StyleBackground(Sprite sprite)
        {
            value = new Background { sprite = sprite };
        }

        /// <summary>StyleKeyword.None: no image.</summary>
        public static implicit operator StyleBackground(StyleKeyword k) => new StyleBackground();
    }

    public struct Translate
    {
        public Length x, y;

        public Translate(Length x, Length y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct StyleTranslate
    {
        public Translate value;

        public StyleTranslate(Translate v)
        {
            value = v;
        }
    }

    public struct Scale
    {
        public Vector3 value;

        public Scale(Vector2 v)
        {
            value = new Vector3(v.x, v.y, 1f);
        }

        public Scale(Vector3 v)
        {
            value = v;
        }
    }

    public struct StyleScale
    {
        public Scale value;

        public StyleScale(Scale v)
        {
            value = v;
        }

        public static implicit operator StyleScale(Scale v) => new StyleScale(v);
    }
}

namespace UnityEngine
{
    public enum TextAnchor { MiddleCenter }
}

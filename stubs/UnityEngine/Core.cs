// Stand-in for the Unity engine (UnityEngine), which can't run here: colours, small value
// types, global settings, enums and attributes, with only the members that the library, the
// example and the tests call; see README.md.
using System;

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r;
            g = _g;
            b = _b;
            a = _a;
        }

        public Color(float _r, float _g, float _b) : this(_r, _g, _b, 1f)
        {
        }

        public static Color white => new Color(1, 1, 1, 1);
        public static Color clear => new Color(0, 0, 0, 0);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
        public static Color red => new Color(1, 0, 0, 1);

        /// <summary>
        /// RGB from sRGB to linear; alpha is kept.
        /// </summary>
        public Color linear => new Color(ToLinear(r), ToLinear(g), ToLinear(b), a);

        /// <summary>
        /// RGB from linear to sRGB; alpha is kept.
        /// </summary>
        public Color gamma => new Color(ToGamma(r), ToGamma(g), ToGamma(b), a);

        public float grayscale => 0.299f * r + 0.587f * g + 0.114f * b;

        /// <summary>
        /// _t is clamped to 0..1.
        /// </summary>
        public static Color Lerp(Color _a, Color _b, float _t) => _a + (_b - _a) * Mathf.Clamp01(_t);

        public static Color operator +(Color _a, Color _b) => new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a);
        public static Color operator -(Color _a, Color _b) => new Color(_a.r - _b.r, _a.g - _b.g, _a.b - _b.b, _a.a - _b.a);
        public static Color operator *(Color _a, Color _b) => new Color(_a.r * _b.r, _a.g * _b.g, _a.b * _b.b, _a.a * _b.a);
        public static Color operator *(Color _a, float _b) => new Color(_a.r * _b, _a.g * _b, _a.b * _b, _a.a * _b);
        public static Color operator *(float _b, Color _a) => _a * _b;
        public static Color operator /(Color _a, float _b) => new Color(_a.r / _b, _a.g / _b, _a.b / _b, _a.a / _b);

        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);

        static float ToLinear(float _value)
        {
            return _value <= 0.04045f ? _value / 12.92f : (float)Math.Pow((_value + 0.055f) / 1.055f, 2.4f);
        }

        static float ToGamma(float _value)
        {
            return _value <= 0.0031308f ? _value * 12.92f : 1.055f * (float)Math.Pow(_value, 1 / 2.4f) - 0.055f;
        }
    }

    /// <summary>
    /// Only named by the procedural texture path, which never runs here.
    /// </summary>
    public struct Color32
    {
    }

    public struct Rect
    {
        /// <summary>
        /// Unity's Rect has public x, y, width and height properties. Here they are internal
        /// fields, so only this assembly can read them.
        /// </summary>
        internal float x;
        internal float y;
        internal float width;
        internal float height;

        public Rect(float _x, float _y, float _width, float _height)
        {
            x = _x;
            y = _y;
            width = _width;
            height = _height;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 _origin, Vector3 _direction)
        {
            origin = _origin;
            direction = _direction.normalized;
        }

        internal Vector3 origin { get; }
        internal Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public float distance;
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask _mask) => _mask.value;
    }

    public struct BoneWeight
    {
    }

    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
    }

    public static class LightmapSettings
    {
        /// <summary>
        /// A scene without lightmaps has none, so every index is out of range.
        /// </summary>
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Unity makes this a read-only property that follows the project's colour space. Here it
        /// is a writable field that starts at Gamma.
        /// </summary>
        public static ColorSpace activeColorSpace = ColorSpace.Gamma;
    }

    public static class Application
    {
        /// <summary>
        /// The library runs in the editor, never in play mode.
        /// </summary>
        public static bool isPlaying => false;
    }

    public static class Debug
    {
        /// <summary>
        /// Unity sends errors and warnings to its Console and log with their level. Here both go to
        /// standard error as plain text, with nothing to tell them apart.
        /// </summary>
        public static void LogError(object _message)
        {
            Console.Error.WriteLine(_message);
        }

        public static void LogWarning(object _message)
        {
            Console.Error.WriteLine(_message);
        }
    }

    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum CubemapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public enum RenderingPath { Forward = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum ColorSpace { Gamma = 0, Linear = 1 }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Unity's RangeAttribute keeps the bounds in its min and max fields. This constructor
        /// discards both.
        /// </summary>
        public RangeAttribute(float _min, float _max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string _menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

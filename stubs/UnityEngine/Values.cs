// Stand-in for the Unity engine (UnityEngine): vectors, colours, rects, maths, time and the
// other plain engine types the plug-in uses. Nothing is drawn.
using System.Diagnostics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);

        public override string ToString() => $"({x}, {y})";
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : (value > max ? max : value);
        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static int RoundToInt(float f) => (int)System.Math.Round(f, System.MidpointRounding.ToEven);
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Min(float a, float b) => a < b ? a : b;
    }

    /// <summary>unscaledTime is a real clock: seconds since the engine stand-in was first used.</summary>
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// Always 1920 in this stub, unlike Unity, which reports the current screen or window
        /// width.
        /// </summary>
        public static int width => 1920;
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public class Font : Object { }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    /// <summary>Holds no pixels: nothing is drawn.</summary>
    public class Texture2D : Object
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }

        public void SetPixels(Color[] colors) { }
        public void Apply() { }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Ignores every argument and returns an empty sprite, unlike Unity, which builds the
        /// sprite from the texture region.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    /// <summary>
    /// Maps a screen point into a rect by a plain translation: the rect's origin is the sum of the
    /// anchored positions from it up to its root.
    /// </summary>
    public static class RectTransformUtility
    {
        /// <summary>
        /// Ignores cam, scale, pivot and anchors and always returns true, unlike Unity, which
        /// projects the point through the camera onto the rect's plane and can return false.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector2 origin = Vector2.zero;
            for (Transform t = rect; t is RectTransform rt; t = t.parent) origin += rt.anchoredPosition;
            localPoint = screenPoint - origin;
            return true;
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }
}

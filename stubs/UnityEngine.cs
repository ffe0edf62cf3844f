// Stand-in for the game engine: keys, the clock and the graphics device that a host sets, and the maths the plugin uses.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z }

    public struct Vector3 { public float x, y, z; }

    public static class Time { public static float unscaledTime; }

    public static class Input
    {
        public static readonly HashSet<KeyCode> held = new();
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => System.Math.Max(a, b);
        public static float Min(float a, float b) => System.Math.Min(a, b);
        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
        public static int CeilToInt(float f) => (int)System.Math.Ceiling(f);
    }

    public static class SystemInfo { public static Rendering.GraphicsDeviceType graphicsDeviceType = Rendering.GraphicsDeviceType.Vulkan; }

    namespace Rendering { public enum GraphicsDeviceType { Null, Vulkan } }
}

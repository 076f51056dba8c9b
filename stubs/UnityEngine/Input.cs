// Stand-in for Unity's input, time, debug log and keys. The caller (a test, or the host's frame
// loop) says which keys are held and which went down this frame, and moves the clock.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_held = new();
        private static readonly HashSet<KeyCode> s_down = new();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);

        /// <summary>The key goes down this frame and stays held until released.</summary>
        public static void Press(KeyCode key) { s_held.Add(key); s_down.Add(key); }
        public static void NextFrame() => s_down.Clear();
        public static void ReleaseAll() { s_held.Clear(); s_down.Clear(); }
    }

    public static class Time
    {
        public static float time { get; set; }
        public static float deltaTime { get; set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; set; }

        /// <summary>The host's frame loop moves the clock one step.</summary>
        public static void Step(float dt)
        {
            time += dt;
            deltaTime = dt;
            frameCount++;
            Input.NextFrame();
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; } = new();
        public Rect rect { get; set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Unity's Shader.Find returns null for a shader name it cannot find. This stub always
        /// returns a new Shader carrying the requested name.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = Array.Empty<Material>();
        /// <summary>
        /// Unity's materials getter gives the renderer its own instanced copies. Here it is the
        /// same array as sharedMaterials, so changing one changes the other.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
    }

    public class MeshRenderer : Renderer
    {
    }
}

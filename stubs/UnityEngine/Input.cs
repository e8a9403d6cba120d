// Stand-in for Unity's input, time, screen and cursor (UnityEngine.InputLegacyModule, CoreModule). The game
// stand-in drives them: it holds keys and buttons for a frame, then moves the clock on.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Exclaim = 33, Ampersand = 38, Quote = 39,
        Minus = 45, Period = 46, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, RightShift = 303, LeftShift = 304, Mouse0 = 323, Mouse1,
    }

    public static class Input
    {
        private static HashSet<KeyCode> _held = new(), _was = new();

        public static bool GetKeyDown(KeyCode k) => _held.Contains(k) && !_was.Contains(k);
        public static bool GetKey(KeyCode k) => _held.Contains(k);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);

        /// <summary>The game stand-in: what is held down on the frame about to run.</summary>
        public static void NextFrame(IEnumerable<KeyCode> held)
        {
            _was = _held;
            _held = new HashSet<KeyCode>(held);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>The game stand-in: one frame of dt seconds begins.</summary>
        public static void Advance(float dt)
        {
            frameCount++;
            unscaledTime += dt;
            time += dt;
        }
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState = CursorLockMode.Locked;
        public static bool visible;
    }

    /// <summary>Assets by path, registered by the game stand-in.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Assets = new();
        public static void Register(string path, Object asset) => Assets[path] = asset;
        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out var a) && a != null ? a as T : null;
    }
}

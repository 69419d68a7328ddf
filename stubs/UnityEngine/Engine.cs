// Stand-in for the Unity engine, not its code: the engine's static services that src/ calls,
// written from those calls. The console stands in for the screen; the host sets input, time and
// the StreamingAssets folder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public static class Application
    {
        /// <summary>Set by the host: the folder the data files are read from.</summary>
        public static string streamingAssetsPath { get; set; }
    }

    public static class Time
    {
        /// <summary>Seconds per fixed step; set by the host.</summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>The host runs one frame per fixed step, so a frame lasts a fixed step.</summary>
        public static float deltaTime => fixedDeltaTime;
    }

    public enum KeyCode
    {
        A,
        D,
        E,
        Q,
        S,
        W
    }

    /// <summary>The keyboard and mouse: nothing is pressed until the host says so.</summary>
    public static class Input
    {
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static readonly HashSet<int> HeldMouseButtons = new HashSet<int>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);

        public static bool GetMouseButton(int button) => HeldMouseButtons.Contains(button);

        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0;
    }

    public static class GUI
    {
        /// <summary>Writes the box's text to the console.</summary>
        public static void Box(Rect position, string text) => Console.WriteLine(text);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

// Stands in for Unity's device side: Input (set by whoever drives Engine.Step), Touch, KeyCode, Application,
// Debug, Screen, Handheld and Social.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Input
    {
        static Vector3 mouse;
        static readonly bool[] buttons = new bool[3];
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => touches[index];

        public static void SetMousePosition(Vector3 position) => mouse = position;
        public static void SetMouseButton(int button, bool held) => buttons[button] = held;
        // GetKeyDown(key) is true during the next frame only.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void BeginFrame() { down.UnionWith(pressed); pressed.Clear(); }
        internal static void EndFrame() => down.Clear();
        internal static void Clear() { mouse = Vector3.zero; Array.Clear(buttons); pressed.Clear(); down.Clear(); }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode { None = 0, Escape = 27 }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public class Application
    {
        static string persistent;
        static string Under(string dir) => Path.Combine(AppContext.BaseDirectory, dir);

        // Created on first use, like the device's app storage.
        public static string persistentDataPath
        {
            get { persistent ??= Under("PersistentData"); Directory.CreateDirectory(persistent); return persistent; }
            set => persistent = value;
        }
        public static string streamingAssetsPath { get; set; } = Under("StreamingAssets");
        public static string dataPath { get; set; } = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.NotReachable;
        // The machine's language, from its UI culture's language ("French" for fr-FR), as Unity reports the device's.
        public static SystemLanguage systemLanguage { get; set; } = Language(CultureInfo.CurrentUICulture);
        public static string version { get; set; } = "1.0";
        // Set by Quit(); the host ends the program when it sees it.
        public static bool quitRequested { get; set; }

        static SystemLanguage Language(CultureInfo culture)
        {
            string name = (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName;
            return Enum.TryParse(name.Replace(" ", "").Replace("(", "").Replace(")", ""), out SystemLanguage language) ? language : SystemLanguage.Unknown;
        }

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static void Quit() => quitRequested = true;
    }

    public sealed class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Out.WriteLine("Error: " + message);
    }

    public sealed class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large = 0, InversedLarge, Small, InversedSmall }

    public class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
    }

    public sealed class Social
    {
        public static void ShowLeaderboardUI() { }
    }
}

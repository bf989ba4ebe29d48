// Stand-in for the Unity engine: Application (data folder, language, platform, quit, URLs), SystemLanguage, RuntimePlatform.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    // Only the languages the game names (Chinese and its two variants), English and Unknown.
    public enum SystemLanguage
    {
        Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16
    }

    public static class Application
    {
        private static string s_PersistentDataPath;

        /// <summary>The folder kept across runs (PlayerPrefs live there). Settable in the stand-in: the start or a test
        /// chooses it; by default a folder in the user's local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(baseDir)) baseDir = Path.GetTempPath();
                    s_PersistentDataPath = Path.Combine(baseDir, "BearsVsVampires");
                }
                return s_PersistentDataPath;
            }
            set { s_PersistentDataPath = value; }
        }

        /// <summary>The language of the process culture (UI culture first): Chinese (simplified or traditional by its
        /// script), English, or Unknown for the rest.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                if (string.IsNullOrEmpty(c.Name)) c = CultureInfo.CurrentCulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh":
                        if (c.Name == "zh") return SystemLanguage.Chinese;
                        bool traditional = c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") || c.Name.EndsWith("MO");
                        return traditional ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "en": case "iv": return SystemLanguage.English;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>Asks the start to end its loop.</summary>
        public static void Quit() { Engine.QuitRequested = true; }

        /// <summary>Prints the address instead of opening it.</summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }
    }
}

using System;
using System.IO;
using UnityEngine;

namespace Host
{
    // What the Unity player does before the first frame: the data folder, the screen, the prefabs and resources,
    // and the builders of scene 0 (menu) and scene 2 (battle). Tests call Install with a temporary folder.
    public static class HostSetup
    {
        public const float Step = 1f / 30f;   // game time per frame

        // The data folder: the BVV_DATA environment variable, else a folder of the user's.
        public static string DefaultDataPath()
        {
            string env = Environment.GetEnvironmentVariable("BVV_DATA");
            if (!string.IsNullOrEmpty(env)) return env;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BearsVsVampires");
        }

        public static void Install(string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            Screen.width = 1920;
            Screen.height = 1080;
            Prefabs.BuildAll();
            Engine.RegisterScene(0, Scenes.Menu);
            Engine.RegisterScene(2, Scenes.Battle);
        }

        // Runs frames of Step game time for the given seconds (at least one frame); stops early when the game quits.
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / Step));
            for (int i = 0; i < frames && !Engine.QuitRequested; i++) Engine.Frame(Step);
        }
    }
}

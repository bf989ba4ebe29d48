using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh game for each test: the start's scenes on an empty data folder, the menu loaded.
public abstract class Game : IDisposable
{
    /// <summary>
    /// A folder of its own for each test, so no test reads PlayerPrefs or saves left by another.
    /// The "N" format gives 32 hex digits with no hyphens, and Dispose deletes the folder.
    /// </summary>
    protected readonly string data = Path.Combine(Path.GetTempPath(), "bvv-test-" + Guid.NewGuid().ToString("N"));

    protected Game()
    {
        Engine.Reset();
        UnityEngine.Random.InitState(11);   // the game's dice, the same in every run
        // A new process in Unity: the kept SettingsObject is made again.
        typeof(SettingsObject).GetField("create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        SettingsObject.Screen = SettingsObject.SCREEN.NONE;   // the menu opens on its main screen, not a battle's way back
        GameUIController.run_ftu = false;
        AI.enable = true;   // the vampire opponent plays unless a test switches it off (the debug panel's switch)
        // The host is pointed at the data folder before the first scene loads, so the menu starts
        // with nothing kept.
        HostSetup.Install(data);
        Engine.LoadScene(0);
        Engine.Frame(HostSetup.Step);
    }

    public void Dispose()
    {
        Engine.Reset();
        UnityEngine.Purchasing.StandInStore.PurchasesSucceed = false;
        Time.timeScale = 1f;
        // A folder still held open is left behind instead of failing the test. Any other exception
        // still propagates.
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    // The player's way into a battle: play, the campaign, the level button; "no" to the first-launch tutorial.
    // A level above 2 is behind the store: the test pays for it (the store stand-in answers unpaid otherwise);
    // campaign 2 opens after level 10.
    protected static LevelManager StartLevel(int level)
    {
        if (level > 2) UnityEngine.Purchasing.StandInStore.PurchasesSucceed = true;
        // This only raises the completed level and never lowers it. The menu is reloaded so that
        // it reads the new value.
        if (SettingsObject.CompletedLevel < level - 1)   // level n opens once level n-1 is completed
        {
            SettingsObject.CompletedLevel = level - 1;
            Engine.LoadScene(0);
        }
        Wait(3f);
        Click("MenuGUI/play/Button");
        Wait(3f);
        // For example, level 11 gives campaign 2, icon 1 in "level_I_II", and level 10 gives
        // campaign 1, icon 10 in "level_IX_X".
        int campaign = (level - 1) / 10 + 1;
        Click("MenuGUI/campaign_panel/panel/portrait_panel/Button_portrait_" + (campaign == 1 ? "one" : "two"));
        Wait(2f);
        string[] pairs = { "level_I_II", "level_III_IV", "level_V_VI", "level_VII_VIII", "level_IX_X" };
        int n = (level - 1) % 10 + 1;
        Click("MenuGUI/levels_panel/C" + campaign + "/bars_panel/" + pairs[(n - 1) / 2] + "/icon_" + n);
        Wait(2f);
        // Answered only when the panel is active, since GameObject.Find never returns inactive
        // objects.
        if (GameObject.Find("MenuGUI/ftu_panel/no") != null) Click("MenuGUI/ftu_panel/no");
        Wait(3f);
        return Find("Level").GetComponent<LevelManager>();
    }

    protected static void Wait(float seconds) { HostSetup.Run(seconds); }

    // An item made from its prefab, as the save's restore or a unit makes it (LevelManager.prefabs_dict_item).
    protected static T Make<T>(LevelManager lm, string name) where T : Item
    {
        GameObject obj = UnityEngine.Object.Instantiate(lm.prefabs_dict_item[name]);
        obj.SetActive(true);
        return obj.GetComponent<T>();
    }

    protected static void Click(string path)
    {
        string said = Commands.Click(path);
        // Fails at once if the host did not click, instead of timing out later on a missing
        // object.
        Assert.StartsWith("host: clicked", said);
        Wait(HostSetup.Step);
    }

    // What the game logs (Debug.Log, uncaught exceptions: standard output) while act runs.
    protected static string Log(Action act)
    {
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // The finally block restores the console even when act throws, so later output is not
        // swallowed.
        try { act(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    protected static string Text(string path) { return Find(path).GetComponent<UnityEngine.UI.Text>().text; }

    protected static GameObject Find(string path)
    {
        GameObject go = GameObject.Find(path);
        Assert.True(go != null, "no active object " + path);
        return go;
    }
}

using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh game for each test: the start's scenes on an empty data folder, the menu loaded.
public abstract class Game : IDisposable
{
    protected readonly string data = Path.Combine(Path.GetTempPath(), "bvv-test-" + Guid.NewGuid().ToString("N"));

    protected Game()
    {
        Engine.Reset();
        // A new process in Unity: the kept SettingsObject is made again.
        typeof(SettingsObject).GetField("create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        HostSetup.Install(data);
        Engine.LoadScene(0);
        Engine.Frame(HostSetup.Step);
    }

    public void Dispose()
    {
        Engine.Reset();
        Time.timeScale = 1f;
        try { Directory.Delete(data, true); } catch (IOException) { }
    }

    protected static void Wait(float seconds) { HostSetup.Run(seconds); }

    protected static void Click(string path)
    {
        string said = Commands.Click(path);
        Assert.StartsWith("host: clicked", said);
        Wait(HostSetup.Step);
    }

    protected static string Text(string path) { return Find(path).GetComponent<UnityEngine.UI.Text>().text; }

    protected static GameObject Find(string path)
    {
        GameObject go = GameObject.Find(path);
        Assert.True(go != null, "no active object " + path);
        return go;
    }
}

using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the host on a fresh data folder, as a player starting the game.</summary>
public abstract class Play : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "jewel-tests", Guid.NewGuid().ToString("N"));
    protected Host Host;

    protected Play()
    {
        Start();
    }

    protected void Start(int seed = 1)
    {
        Host = new Host(seed, DataDir);
    }

    /// <summary>Runs each command and returns what the last printed.</summary>
    protected string Do(params string[] commands)
    {
        string output = "";
        foreach (string command in commands)
        {
            output = Host.Run(command);
        }
        return output;
    }

    protected static T Get<T>(string tag) => GameObject.FindGameObjectWithTag(tag).GetComponent<T>();

    protected static SaveData Save => Get<SaveData>("Data");

    protected string SaveFile => File.ReadAllText(Path.Combine(DataDir, "SaveData.json"));

    protected static void NoErrors() => Assert.True(Engine.Errors.Count == 0, string.Join("\n", Engine.Errors.Select(e => e.ToString())));

    public void Dispose()
    {
        Directory.Delete(DataDir, true);
    }
}

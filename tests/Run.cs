using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the example host in a fresh working folder (so a fresh config file), with the log and
/// status output captured.
/// </summary>
public sealed class Run : IDisposable
{
    public readonly Host Host;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    public readonly string Folder = Directory.CreateTempSubdirectory("vfa").FullName;

    public Run(bool properSave = true, Action beforeContent = null, string config = null)
    {
        Directory.SetCurrentDirectory(Folder);
        if (config != null)
        {
            Directory.CreateDirectory("BepInEx/config");
            File.WriteAllText("BepInEx/config/com.valnetix.voidfiendalternates.cfg", config);
        }
        Console.SetOut(output);
        try { Host = new Host(properSave, beforeContent); }
        catch { Restore(); throw; }
    }

    public string Log => output.ToString();
    public Run Do(params string[] lines) { foreach (var line in lines) Host.Do(line); return this; }
    public string Status() => Host.Status();
    /// <summary>The health each enemy has lost, in the order they were spawned.</summary>
    public float[] Lost() => Host.Enemies.Select(e => e.healthComponent.fullHealth - e.healthComponent.health).ToArray();

    public void Dispose()
    {
        Host.Dispose();
        Restore();
    }

    /// <summary>Gives the console back and removes the run's folder.</summary>
    void Restore()
    {
        Console.SetOut(console);
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Folder, true);
    }
}

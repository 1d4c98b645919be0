/*
 * Drives a scripted game run through config text and input commands, then checks what the
 * accessibility and diagnostics options change. The diagnostics tests count metric lines in the
 * run log and listen on the static Telemetry.Sample event. The rendering test keeps the renderers
 * from a shot that is still held and compares their alpha and point counts between full and
 * reduced settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VoidFiendAlternates;
using Xunit;

public class OptionsTests
{
    /// <summary>
    /// Writes a two-section config, and C# formats each bool as True or False; the written-file
    /// test below instead reads the file the run itself writes.
    /// </summary>
    static string Config(bool reducedFlashing = true, bool lowDensity = false, bool telemetry = false) =>
        $"[Accessibility]\nReducedFlashing = {reducedFlashing}\nLowEffectDensity = {lowDensity}\n[Diagnostics]\nTelemetry = {telemetry}\n";
    /// <summary>
    /// Makes one charged Impale shot: hold for 0.3 s, then 0.6 s for it to finish, 0.9 s in all.
    /// </summary>
    static readonly string[] Impale = { "press primary", "wait 0.3", "release primary", "wait 0.6" };
    /// <summary>
    /// Counts every log line that contains the metric tag, so the test sees only how many summaries
    /// were written.
    /// </summary>
    static int Metrics(Run run) => run.Log.Split('\n').Count(l => l.Contains("VFA_METRIC"));

    [Fact]
    public void DiagnosticsLogSummedMetricsAtMostEvery30SecondsWhenTurnedOn()
    {
        using var run = new Run(config: Config(telemetry: true));
        run.Do("enemy 0 0 10", "pick primary VoidFiendAlt.Primary.Impale").Do(Impale).Do("wait 31").Do(Impale);
        Assert.Contains("[Info: Void Fiend Alternates] VFA_METRIC VoidFiendAlt.Primary.Impale.Controlled/activation=", run.Log);
        int lines = Metrics(run);
        // These two shots span about 11.8 s (0.9 + 10 + 0.9), which is well under 30 s since the
        // last summary, so no new line may appear.
        run.Do(Impale).Do("wait 10").Do(Impale);
        Assert.Equal(lines, Metrics(run));
    }

    [Fact]
    public void DiagnosticsAreOffByDefaultInTheWrittenConfigFile()
    {
        using var run = new Run();
        run.Do("enemy 0 0 10", "pick primary VoidFiendAlt.Primary.Impale").Do(Impale).Do("wait 31").Do(Impale);
        // With no config passed, telemetry stays off, and the file the run writes must say so in
        // lowercase.
        Assert.Equal(0, Metrics(run));
        Assert.Contains("Telemetry = false", File.ReadAllText(Path.Combine(run.Folder, "BepInEx/config/com.valnetix.voidfiendalternates.cfg")));
    }

    [Fact]
    public void EveryTelemetryListenerHearsEachEventEvenWhenOneThrows()
    {
        var heard = new List<(string, string, float)>();
        Action<string, string, float> throws = (k, m, v) => throw new InvalidOperationException(), listens = (k, m, v) => heard.Add((k, m, v));
        // The thrower is added first, so the second listener is only reached if each listener is
        // called on its own; the finally block removes both because the event is static and would
        // reach later tests.
        Telemetry.Sample += throws; Telemetry.Sample += listens;
        try
        {
            using var run = new Run();
            run.Do("pick primary VoidFiendAlt.Primary.Impale", "press primary", "wait 0.1", "release primary");
            Assert.Contains(("VoidFiendAlt.Primary.Impale.Controlled", "activation", 1f), heard);
            Assert.Contains("[Warning: Void Fiend Alternates] Telemetry listener failed: InvalidOperationException", run.Log);
        }
        finally { Telemetry.Sample -= throws; Telemetry.Sample -= listens; }
    }

    /// <summary>
    /// Holds primary for 0.35 s without releasing, so the ribbons, filaments and the single trail
    /// are still in the scene when they are collected.
    /// </summary>
    static (LineRenderer[] effect, LineRenderer[] shot, TrailRenderer trail) Lines(bool reducedFlashing, bool lowDensity)
    {
        using var run = new Run(config: Config(reducedFlashing, lowDensity));
        run.Do("enemy 0 0 10", "pick primary VoidFiendAlt.Primary.Impale", "press primary", "wait 0.35");
        var lines = UnityEngine.Object.FindObjectsOfType<LineRenderer>();
        return (lines.Where(l => l.gameObject.name.StartsWith("Void ribbon")).Take(4).ToArray(),
            lines.Where(l => l.gameObject.name.StartsWith("Void filament")).ToArray(), UnityEngine.Object.FindObjectsOfType<TrailRenderer>().Single());
    }

    [Fact]
    public void ReducedFlashingDimsAndLowDensityThinsTheLines()
    {
        var full = Lines(false, false);
        var calm = Lines(true, true);
        Assert.Equal((4, 4), (full.effect.Length, full.shot.Length));
        Assert.All(full.effect.Concat(full.shot), l => Assert.True(l.enabled && l.positionCount == 49));
        // Low density leaves the first two of each group of four on and turns the last two off.
        Assert.Equal(new[] { true, true, false, false }, calm.effect.Select(l => l.enabled));
        Assert.Equal(new[] { true, true, false, false }, calm.shot.Select(l => l.enabled));
        // Point counts drop from 49 to 25, the same span sampled at every second point ((49 − 1) /
        // 2 + 1).
        Assert.All(calm.effect.Concat(calm.shot).Where(l => l.enabled), l => Assert.Equal(25, l.positionCount));
        Assert.Equal(full.effect[0].startColor.a * .65f, calm.effect[0].startColor.a, 4);
        Assert.Equal(full.shot[1].startColor.a * .65f, calm.shot[1].startColor.a, 4);
        // Trail alpha is a fixed pair, 0.55 and 0.35, rather than the 0.65 scale used on the
        // lines.
        Assert.Equal((.55f, .35f), (full.trail.startColor.a, calm.trail.startColor.a));
    }
}

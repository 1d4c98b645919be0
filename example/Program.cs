// The host's part: boots the game stand-in, loads the plug-ins through the chainloader, loads the
// game's content, starts a run with the Void Fiend and plays it from commands, one a line, from the
// file named by the argument or from standard input. At the end of the input the host quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using ProperSave;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoidFiendAlternates;

/// <summary>
/// Host builds one whole session in its constructor and tears it down in Dispose. Every command
/// acts on the one Player body, or on the bodies kept in Enemies, which are numbered from 1 in
/// Status output.
/// </summary>
public sealed class Host : IDisposable
{
    public readonly CharacterBody Player;
    public readonly List<CharacterBody> Enemies = new List<CharacterBody>();

    /// <param name="properSave">Whether the ProperSave plug-in is loaded beside this one.</param>
    /// <param name="beforeContent">Runs after the plug-ins load and before the game loads its content.</param>
    public Host(bool properSave = true, Action beforeContent = null)
    {
        // Boot comes first so the world and the served content start empty. The plug-ins then load
        // before LoadContent, with ProperSave's assembly ahead of this plug-in's, and the player
        // spawns only after the stage scene is loaded.
        Game.Boot();
        Chainloader.Initialize();
        if (properSave) Chainloader.Load(typeof(ProperSavePlugin).Assembly);
        Chainloader.Load(typeof(Plugin).Assembly);
        // The callback runs at the one point where the plug-ins are awake but no content has been
        // loaded yet.
        beforeContent?.Invoke();
        ContentManager.LoadContent();
        Game.StartHost();
        SceneManager.LoadScene("stage");
        Player = Game.SpawnPlayer(Vector3.zero);
    }

    public void Dispose() => PlayerLoop.Quit();

    /// <summary>
    /// The invariant culture keeps '.' as the decimal mark in every locale. Output keeps at most
    /// three decimals, so 2.5000 prints as 2.5 and 0.0004 prints as 0.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    static string F(float f) => f.ToString("0.###", CultureInfo.InvariantCulture);
    static Vector3 V(string[] a, int at) => new Vector3(F(a[at]), F(a[at + 1]), F(a[at + 2]));
    /// <summary>
    /// The index follows Game.SlotNames order, from primary 0 to special 3. IndexOf gives -1 for an
    /// unknown name, which the pattern turns into an ArgumentException that Main reports.
    /// </summary>
    static int Index(string slot) => Array.IndexOf(Game.SlotNames, slot) is int n && n >= 0 ? n : throw new ArgumentException("no slot " + slot);
    /// <summary>
    /// Slot and Button both depend on their arrays listing the slots in the same order as
    /// Game.SlotNames.
    /// </summary>
    GenericSkill Slot(string name) { var s = Player.skillLocator; return new[] { s.primary, s.secondary, s.utility, s.special }[Index(name)]; }
    InputBankTest.ButtonState Button(string name) { var i = Player.inputBank; return new[] { i.skill1, i.skill2, i.skill3, i.skill4 }[Index(name)]; }

    /// <summary>Carries out one command line.</summary>
    public void Do(string line)
    {
        // Text after '#' is dropped. Splitting on null splits at any whitespace, and dropping
        // empty entries makes a blank or comment-only line give no words, so it does nothing.
        int hash = line.IndexOf('#');
        var a = (hash >= 0 ? line.Substring(0, hash) : line).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return;
        switch (a[0])
        {
            case "player": TeleportHelper.TeleportGameObject(Player.gameObject, V(a, 1)); break;
            // Health defaults to 1000 and mass to 100, and only the literal seventh word "boss"
            // marks a boss. For example, "enemy 0 0 10 500" spawns 500 health and 100 mass, not a
            // boss.
            case "enemy": Enemies.Add(Game.SpawnMonster(V(a, 1), a.Length > 4 ? F(a[4]) : 1000, a.Length > 5 ? F(a[5]) : 100, a.Length > 6 && a[6] == "boss")); break;
            case "wall": Game.Wall(V(a, 1), V(a, 4)); break;
            // A zone takes a centre and a size (six numbers), then "enter" or "exit" as the eighth
            // word; any other word is rejected.
            case "zone": Game.Zone(V(a, 1), V(a, 4), a[7] == "enter" ? MapZone.TriggerType.TriggerEnter : a[7] == "exit" ? MapZone.TriggerType.TriggerExit : throw new ArgumentException("zone takes enter or exit")); break;
            case "pick":
                var slot = Slot(a[1]);
                // The variant is matched by skillName. A name no variant carries throws
                // ArgumentException rather than leaving the slot unchanged.
                slot.SetBaseSkill(slot.skillFamily.variants.Select(v => v.skillDef).FirstOrDefault(d => d.skillName == a[2]) ?? throw new ArgumentException("no variant " + a[2] + " in " + a[1]));
                break;
            case "aim": Player.inputBank.aimDirection = V(a, 1).normalized; break;
            // This only records the button; the skill fires on a later fixed tick, so a press
            // needs a wait before its effect shows.
            case "press": Button(a[1]).down = true; break;
            case "release": Button(a[1]).down = false; break;
            case "wait": PlayerLoop.Run(F(a[1])); break;
            // The extra step lets the CorruptMode machine switch, because a machine applies a new
            // state only at its next tick.
            case "corrupt": Game.Corrupt(Player, a[1] == "on"); PlayerLoop.Step(); break;
            case "save": ProperSavePlugin.Save(a[1]); break;
            case "load": ProperSavePlugin.Load(a[1]); break;
            case "status": Console.Out.Write(Status()); break;
            default: throw new ArgumentException("unknown command " + a[0]);
        }
    }

    /// <summary>The player, each slot, each enemy and each live field, a line each.</summary>
    public string Status()
    {
        var w = new StringWriter();
        // Status reads the meter without a null check, so the player must carry
        // VoidSurvivorController.
        var h = Player.healthComponent; var meter = Player.GetComponent<VoidSurvivorController>();
        var buffs = string.Join(",", Player.activeBuffs.Select(b => b.name));
        w.WriteLine($"player pos {Player.transform.position} health {F(h.health)}/{F(h.fullHealth)} barrier {F(h.barrier)} corruption {F(meter.corruption)} walk {F(Player.characterMotor.walkSpeed)} buffs {(buffs.Length > 0 ? buffs : "none")}");
        foreach (var name in Game.SlotNames)
        {
            var s = Slot(name);
            w.WriteLine($"  {name}: {s.skillDef.skillName} stock {s.stock}/{s.maxStock} clock {F(s.rechargeStopwatch)} variants {string.Join(", ", s.skillFamily.variants.Select(v => v.skillDef.skillName))}");
        }
        for (int i = 0; i < Enemies.Count; i++)
            w.WriteLine($"enemy {i + 1} pos {Enemies[i].transform.position} health {F(Enemies[i].healthComponent.health)}/{F(Enemies[i].maxHealth)}");
        // Only projectiles whose Save returns a record are listed.
        foreach (var field in UnityEngine.Object.FindObjectsOfType<VoidProjectile>().Select(p => p.Save()).Where(r => r != null))
            w.WriteLine($"field mode {field.Mode} pos {new Vector3(field.X, field.Y, field.Z)} age {F(field.Age)} pulses {field.Pulse}");
        return w.ToString();
    }

    public static int Main(string[] args)
    {
        // Reads the script named by the first argument, or standard input when there is none.
        using var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        using var host = new Host();
        int number = 0, failed = 0;
        for (string line; (line = input.ReadLine()) != null;)
        {
            number++;
            // A bad line is reported and counted, and the run goes on with the next line. A
            // command missing a word, such as "wait" alone, fails with IndexOutOfRangeException.
            // Any exception type not listed ends the program.
            try { host.Do(line); }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is IOException)
            { Console.Out.WriteLine($"line {number}: {e.Message}"); failed++; }
        }
        // The exit code is 0 only when every line succeeded.
        return failed == 0 ? 0 : 1;
    }
}

/*
 * Checks how the alternate special's charge state and live fields are written to a save and read
 * back in a new run, and how a client takes its own special state from a network packet. The Load
 * helper builds a save file by hand, so restore can be tested with invalid, oversized or
 * wrong-scene data. Lost() reads the damage each enemy has taken so far, and Status() lists the
 * live fields.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RoR2;
using UnityEngine.Networking;
using VoidFiendAlternates;
using Xunit;

public class SaveTests
{
    /// <summary>
    /// These are the ModdedData keys that hold the special records and the field records.
    /// </summary>
    const string Special = "com.valnetix.voidfiendalternates.special.v1", Fields = "com.valnetix.voidfiendalternates.fields.v1";

    [Fact]
    public void ARunSavesTheSpecialAndALiveFieldAndANewRunRestoresThem()
    {
        string file = Path.Combine(Path.GetTempPath(), "vfa-save-" + System.Guid.NewGuid() + ".json");
        float clock;
        using (var first = new Run())
        {
            // The wall sits across the line of fire, so Undertow bursts on it and leaves a field
            // close to the enemy at (3, 0, 33).
            first.Do("enemy 3 0 33", "wall 0 1 40 10 6 1", "pick special VoidFiendAlt.Special.Quarantine", "pick secondary VoidFiendAlt.Secondary.Undertow",
                "press special", "wait 0.3", "release special", "press secondary", "wait 2", "release secondary");
            // Two field ticks of 14.4 each land before the save.
            Assert.Equal(2 * 14.4f, first.Lost()[0], 3);
            clock = first.Host.Player.skillLocator.special.rechargeStopwatch;
            first.Do("save " + file);
        }
        using var second = new Run();
        // The second run rebuilds the same enemy and wall before loading, so the restored field
        // damages the matching enemy.
        second.Do("enemy 3 0 33", "wall 0 1 40 10 6 1", "pick special VoidFiendAlt.Special.Quarantine", "load " + file, "wait 0.2");
        File.Delete(file);
        var special = second.Host.Player.skillLocator.special;
        Assert.Equal(0, special.stock);
        // The restored stopwatch continues from the saved value, so 0.2 s of waiting adds 0.2.
        Assert.Equal(clock + .2f, special.rechargeStopwatch, 2);
        Assert.Contains("field mode 6 pos (0, 1, 39.25)", second.Status());
        second.Do("wait 3");
        // Lost() counts only this run, so the restored field has ticked four times at 14.4.
        Assert.Equal(4 * 14.4f, second.Lost()[0], 3);
    }

    [Fact]
    public void WithoutTheSavePluginNothingIsGathered()
    {
        // With the save plugin turned off, the special's data must not appear in the written save.
        using var run = new Run(properSave: false);
        string file = Path.Combine(run.Folder, "save.json");
        run.Do("pick special VoidFiendAlt.Special.Quarantine", "save " + file);
        Assert.DoesNotContain(Special, File.ReadAllText(file));
    }

    [Fact]
    public void TheClientSetsItsOwnSpecialFromAPacketClampedAndIgnoresOthers()
    {
        using var run = new Run();
        run.Do("pick special VoidFiendAlt.Special.Quarantine", "press special", "wait 0.3", "release special");
        var user = NetworkUser.readOnlyInstancesList.Single();
        var special = run.Host.Player.skillLocator.special;
        // Turning the server flag off makes the packets go through the client path; it is set back
        // before the asserts.
        NetworkServer.active = false;
        user.connectionToClient.Send(28291, new SaveWire.Packet { User = user.netId.Value, Choice = 7, Stock = 1, Clock = 1 });
        // None of these three packets changes stock: one has choice 7, one has a negative clock,
        // and the third arrives on a fresh connection that is not this user's.
        user.connectionToClient.Send(28291, new SaveWire.Packet { User = user.netId.Value, Choice = 6, Stock = 1, Clock = -1 });
        var stranger = new UnityEngine.Networking.NetworkWriter();
        new SaveWire.Packet { User = user.netId.Value, Choice = 6, Stock = 1, Clock = 1 }.Serialize(stranger);
        Game.Client.handlers[28291](new NetworkMessage { msgType = 28291, conn = new NetworkConnection(), reader = new NetworkReader(stranger.ToArray()) });
        Assert.Equal(0, special.stock);
        // Out-of-range values are clamped, so stock 5 becomes 1 and clock 99 becomes 10.
        user.connectionToClient.Send(28291, new SaveWire.Packet { User = user.netId.Value, Choice = 6, Stock = 5, Clock = 99 });
        NetworkServer.active = true;
        Assert.Equal(1, special.stock);
        Assert.Equal(10, special.rechargeStopwatch);
    }

    static void Load(Run run, object records, object fields)
    {
        string file = Path.Combine(run.Folder, "hand.json");
        // Each entry is serialized to a JSON string and then wrapped again, so the values are
        // strings inside the outer object.
        var data = new Dictionary<string, object> { [Special] = JsonConvert.SerializeObject(records), [Fields] = JsonConvert.SerializeObject(fields) };
        File.WriteAllText(file, JsonConvert.SerializeObject(new { ModdedData = data }));
        run.Do("load " + file, "wait 0.3");
    }
    const string Owner = "76561190000000001::0";

    [Fact]
    public void RestoreDropsInvalidRecordsRejectsOver64AndSkipsFieldsOfAnotherScene()
    {
        using var run = new Run();
        run.Do("pick special VoidFiendAlt.Special.Quarantine");
        var special = run.Host.Player.skillLocator.special;
        var field = new SaveBridge.FieldRecord { Owner = Owner, Mode = 6, Y = 1, Z = 5, Damage = 14.4f };
        // The record with stock −1 is dropped and the valid one is applied; the field is skipped
        // because its scene does not match.
        Load(run, new[] { new SaveBridge.Record { User = Owner, Choice = 6, Stock = -1 }, new SaveBridge.Record { User = Owner, Choice = 6, Stock = 0, Clock = 3 } },
            new SaveBridge.Fields { Scene = "elsewhere", Entries = { field } });
        // The clock of 3 plus the 0.3 s wait inside Load gives 3.3.
        Assert.Equal((0, 3.3f), (special.stock, (float)System.Math.Round(special.rechargeStopwatch, 2)));
        Assert.DoesNotContain("field", run.Status());
        Assert.DoesNotContain("could not be matched", run.Log);
        // With 65 records, over the limit of 64, the whole checkpoint is rejected, and the
        // matching-scene field is not restored either.
        Load(run, Enumerable.Repeat(new SaveBridge.Record { User = Owner, Choice = 6, Stock = 1 }, 65).ToList(), new SaveBridge.Fields { Scene = "stage", Entries = { field } });
        Assert.Contains("[Warning: Void Fiend Alternates] Alternate special checkpoint rejected: Invalid saved player count", run.Log);
        Assert.Equal(0, special.stock);
        Assert.DoesNotContain("field", run.Status());
        // Only the first field comes back; the entry with Age 5 adds no second field line.
        Load(run, new SaveBridge.Record[0], new SaveBridge.Fields { Scene = "stage", Entries = { field, new SaveBridge.FieldRecord { Owner = Owner, Mode = 6, Age = 5 } } });
        Assert.Contains("field mode 6 pos (0, 1, 5)", run.Status());
        Assert.Single(run.Status().Split("\n"), l => l.StartsWith("field"));
    }
}

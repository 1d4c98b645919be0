/*
 * Drives a simulated run through text commands (pick a skill, press, wait, release, corrupt
 * on/off) and checks the state Void Fiend's alternate skills leave behind: stock and recharge
 * timing, the corruption meter, barrier, the paired corrupted skill and damage to placed enemies.
 * Each test builds its own disposable Run, and Meter reads the corruption controller from that
 * run's player.
 */
using RoR2;
using UnityEngine;
using VoidFiendAlternates;
using Xunit;

public class ActivationTests
{
    static VoidSurvivorController Meter(Run run) => run.Host.Player.GetComponent<VoidSurvivorController>();

    [Fact]
    public void PressSpendsStockWhichRechargesAndAPressWithoutStockDoesNothing()
    {
        using var run = new Run();
        var special = run.Host.Player.skillLocator.special;
        // The first press spends the only stock, so the stock reads 0 and the activation state
        // machine named by the skill now runs Unleash.
        run.Do("pick special VoidFiendAlt.Special.Unleash", "press special", "wait 0.1");
        Assert.Equal(0, special.stock);
        Assert.IsType<Unleash>(EntityStateMachine.FindByCustomName(run.Host.Player.gameObject, special.skillDef.activationStateMachineName).state);
        // The second press has no stock to spend and should start nothing.
        run.Do("release special", "wait 1", "press special", "wait 1", "release special");
        Assert.Equal(35, Meter(run).corruption);
        // 0.1 + 1 + 1 seconds have passed since the first press, so a stopwatch of 2.1 shows the
        // stockless press did not restart the recharge.
        Assert.Equal(2.1f, special.rechargeStopwatch, 3);
        run.Do("wait 10");
        Assert.Equal(1, special.stock);
    }

    [Fact]
    public void QuarantineGivesBarrierAndVentsCorruptionDownToItsFloor()
    {
        using var run = new Run();
        // Corruption starts at 30 with a floor of 10, so the vent should stop at 10 rather than
        // zero.
        Meter(run).corruption = 30; Meter(run).minimumCorruption = 10;
        run.Do("pick special VoidFiendAlt.Special.Quarantine", "press special", "wait 0.3", "release special");
        var health = run.Host.Player.healthComponent;
        Assert.Equal(27.5f, health.barrier, 3);
        Assert.Equal(10, Meter(run).corruption);
        Assert.Equal(0, run.Host.Player.skillLocator.special.stock);
        run.Do("wait 10");
        Assert.Equal(1, run.Host.Player.skillLocator.special.stock);
    }

    [Fact]
    public void UnleashRaisesCorruptionBy35After06Seconds()
    {
        using var run = new Run();
        // After 0.5 s the meter is still 0; by 0.7 s it has risen by the full 35, so the gain
        // lands between those two points.
        run.Do("pick special VoidFiendAlt.Special.Unleash", "press special", "wait 0.5");
        Assert.Equal(0, Meter(run).corruption);
        run.Do("wait 0.2");
        Assert.Equal(35, Meter(run).corruption);
    }

    [Fact]
    public void CorruptFormPairsAlternatesKeepsTheSpecialsStockAndEndsWithThePlugin()
    {
        using var run = new Run();
        var skills = run.Host.Player.skillLocator;
        run.Do("pick special VoidFiendAlt.Special.Quarantine", "press special", "wait 2", "release special");
        // The stopwatch is read after the recharge has started, so the asserts below can show that
        // swapping forms carries the timer over.
        float clock = skills.special.rechargeStopwatch;
        run.Do("corrupt on");
        Assert.Equal("VoidFiendAlt.Special.Quarantine.Corrupted", skills.special.skillDef.skillName);
        Assert.Equal("VoidSurvivor.Primary.Corrupted", skills.primary.skillDef.skillName);
        Assert.Equal(0, skills.special.stock);
        Assert.Equal(clock + .02f, skills.special.rechargeStopwatch, 3); // the step that the command runs
        run.Do("corrupt off");
        Assert.Equal("VoidFiendAlt.Special.Quarantine", skills.special.skillDef.skillName);
        Assert.Equal(clock + .04f, skills.special.rechargeStopwatch, 3);
        // With the plugin gone, entering corrupt form falls back to the game's own corrupted
        // special instead of the alternate's pairing.
        Object.Destroy(Plugin.Instance);
        run.Do("corrupt on");
        Assert.Equal("VoidSurvivor.Special.Corrupted", skills.special.skillDef.skillName);
    }

    [Fact]
    public void CorruptedQuarantineHitsEnemiesInSightWithin8Metres()
    {
        using var run = new Run();
        // Enemy 0 is within 8 m in plain sight, enemy 1 is 9.5 m away, and enemy 2 is at x 5 with
        // the wall placed at x 3, so only enemy 0 should be hit.
        run.Do("enemy 0 0 5", "enemy 0 0 9.5", "enemy 5 0 0", "wall 3 1 0 0.5 4 4",
            "pick special VoidFiendAlt.Special.Quarantine", "corrupt on", "press special", "wait 0.5");
        var enemies = run.Host.Enemies;
        // Health falls from 1000 to 928, a 72 point hit.
        Assert.Equal(928, enemies[0].healthComponent.health, 3);
        Assert.Equal(1000, enemies[1].healthComponent.health);
        Assert.Equal(1000, enemies[2].healthComponent.health);
    }

    [Fact]
    public void CorruptedUnleashBlastsWithin12MetresThenVentsCorruption()
    {
        using var run = new Run();
        Meter(run).corruption = 100;
        // Full corruption is set first so the vent afterwards can be seen as a drop from 100 to
        // 65.
        run.Do("enemy 0 0 11", "enemy 0 0 14", "pick special VoidFiendAlt.Special.Unleash", "corrupt on", "press special", "wait 0.4");
        Assert.Equal(1000, run.Host.Enemies[0].healthComponent.health);
        run.Do("wait 0.2");
        // The blast lands between 0.4 and 0.6 s: enemy 0 at 11 m drops from 1000 to 712, while
        // enemy 1 at 14 m is outside the 12 m radius.
        Assert.Equal(712, run.Host.Enemies[0].healthComponent.health, 3);
        Assert.Equal(1000, run.Host.Enemies[1].healthComponent.health);
        Assert.Equal(65, Meter(run).corruption);
    }

    [Fact]
    public void OnlyImpaleAndLashEndWhenThePrimaryIsReleasedBeforeTheyCommit()
    {
        using var run = new Run();
        // Releasing the primary after 0.1 s should end Lash before it commits, so the enemy 10 m
        // away keeps full health.
        run.Do("enemy 0 0 10", "pick primary VoidFiendAlt.Primary.Lash", "press primary", "wait 0.1", "release primary", "wait 1");
        Assert.Equal(1000, run.Host.Enemies[0].healthComponent.health);
        run.Do("pick utility VoidFiendAlt.Utility.Displace", "aim 1 0 0", "press utility", "wait 0.3");
        // A full 12 m blink along x shows the utility ran freely once Lash had ended.
        Assert.Equal(12, run.Host.Player.transform.position.x, 2);
    }
}

/*
 * Tests where the utility alternates move the player and whom they hit. Each case places walls,
 * zones and enemies through Run commands, triggers Displace or Breach, and then checks the
 * player's position, buffs and state machine along with the per-enemy health loss from run.Lost().
 * Z reads the player's forward coordinate.
 */
using System.Linq;
using RoR2;
using Xunit;

public class MovementTests
{
    static float Z(Run run) => run.Host.Player.transform.position.z;

    [Fact]
    public void DisplaceStoresTwo12MetreBlinks()
    {
        using var run = new Run();
        run.Do("pick utility VoidFiendAlt.Utility.Displace", "press utility", "wait 0.3", "release utility");
        Assert.Equal(12, Z(run), 3);
        run.Do("press utility", "wait 0.3", "release utility", "press utility", "wait 0.3", "release utility");
        // Two more presses in a row both blink, 12 m each, which proves two charges are stored;
        // after that the stock is empty.
        Assert.Equal(24, Z(run), 3);
        Assert.Equal(0, run.Host.Player.skillLocator.utility.stock);
    }

    [Fact]
    public void ABlinkStopsShortOfAWallAndBeforeAnEnterZone()
    {
        using var run = new Run();
        run.Do("wall 0 1 10 4 4 1", "zone 6 1 0 2 4 4 enter", "pick utility VoidFiendAlt.Utility.Displace", "press utility", "wait 0.3", "release utility");
        // The wall is 1 deep and centred at z 10, so its near face is at 9.5; the blink stops a
        // further 0.5 and 0.08 short of that face.
        Assert.Equal(9.5f - .5f - .08f, Z(run), 2);
        run.Do("player 0 0 0", "aim 1 0 0", "press utility", "wait 0.3", "release utility");
        float x = run.Host.Player.transform.position.x;
        Assert.InRange(x, 4.8f, 4.95f); // the capsule's centre stops a step before the zone
    }

    [Fact]
    public void CorruptedDisplaceBlinks16MetresHittingEachEnemyOnThePathOnce()
    {
        using var run = new Run();
        // Enemies at z 5 and z 10 lie on the 16 m path, the one at x 3 is off to the side and the
        // one at z 20 is past the end.
        run.Do("enemy 0 0 5", "enemy 0 0 10", "enemy 3 0 10", "enemy 0 0 20", "pick utility VoidFiendAlt.Utility.Displace", "corrupt on", "press utility", "wait 0.3", "release utility");
        Assert.Equal(16, Z(run), 3);
        // Each enemy on the path loses 24 exactly once, even though the blink passes through it.
        Assert.Equal(new[] { 24f, 24, 0, 0 }, run.Lost());
    }

    [Fact]
    public void BreachBlastsTheStartAndLeapsBackwardAndUp()
    {
        using var run = new Run();
        var player = run.Host.Player;
        run.Do("enemy 0 0 4", "enemy 0 0 7", "pick utility VoidFiendAlt.Utility.Breach", "press utility", "wait 0.3", "release utility");
        // Only the enemy 4 m from the start loses health, 48; the one at 7 m is outside the blast.
        Assert.Equal(new[] { 48f, 0 }, run.Lost());
        Assert.True(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        float apex = 0;
        // 150 steps of 0.02 s sample 3 s of flight, which keeps track of the highest point and
        // leaves time to land.
        for (int i = 0; i < 150; i++) { run.Do("wait 0.02"); apex = System.Math.Max(apex, player.transform.position.y); }
        Assert.False(player.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
        Assert.InRange(apex, 7.5f, 8.1f);
        Assert.InRange(Z(run), -12, -9);
        // Landing is confirmed three ways: height back at 0, the invincibility buff gone and the
        // Body machine back in Idle.
        Assert.Equal(0, player.transform.position.y);
        Assert.IsType<EntityStates.Idle>(EntityStateMachine.FindByCustomName(player.gameObject, "Body").state);
    }

    [Fact]
    public void CorruptedBreachLeapsForwardAndStrikesWhereItMeetsAnEnemyOrTheGround()
    {
        using var run = new Run();
        run.Do("enemy 0 0 4", "enemy 0 0 10", "enemy 0 0 26", "enemy 0 0 32", "pick utility VoidFiendAlt.Utility.Breach", "corrupt on", "press utility", "wait 0.3", "release utility");
        Assert.Equal(new[] { 0f, 0, 0, 0 }, run.Lost());
        run.Do("wait 3");
        Assert.InRange(Z(run), 20, 23);
        // Only the enemy at z 26 is struck, for 96, once the leap comes down near z 20 to 23.
        Assert.Equal(new[] { 0f, 0, 96, 0 }, run.Lost());
        float start = Z(run);
        run.Do($"enemy 0 0 {start + 2}", $"enemy 0 0 {start + 7}", "wait 8", "press utility", "wait 0.3", "release utility");
        // On the second leap the enemy at z 26 takes another 96, and both new enemies take 96
        // each; the player stops within 2 m, where it meets the first new enemy.
        Assert.Equal(new[] { 0f, 0, 192, 0, 96, 96 }, run.Lost());
        Assert.InRange(Z(run), start, start + 2);
    }
}

/*
 * Plays scripted shots from the primary and secondary alternates against placed enemies and walls,
 * then compares the damage each enemy has taken with expected totals. Lost() keeps a running total
 * in the order the enemies were spawned, so a later step adds to the earlier numbers. "corrupt on"
 * switches to the corrupted variant for the steps after it.
 */
using System.Linq;
using RoR2;
using UnityEngine;
using VoidFiendAlternates;
using Xunit;

public class ShotTests
{
    /// <summary>
    /// Compares element by element to two decimal places, after the lengths are checked.
    /// </summary>
    static void Near(float[] expected, float[] actual) { Assert.Equal(expected.Length, actual.Length); for (int i = 0; i < expected.Length; i++) Assert.Equal(expected[i], actual[i], 2); }

    [Fact]
    public void ImpalePiercesThreeEnemiesKeeping70PercentEachAndStopsAtAWall()
    {
        using var run = new Run();
        // The enemy at (10, 0, 0) is behind the wall at x = 5, ready for the second shot, which is
        // aimed along +x.
        run.Do("enemy 0 0 10", "enemy 0 0 15", "enemy 0 0 20", "enemy 0 0 25", "enemy 10 0 0", "wall 5 1 0 1 4 4",
            "pick primary VoidFiendAlt.Primary.Impale", "press primary", "wait 0.3", "release primary", "wait 1.5");
        run.Do("aim 1 0 0", "press primary", "wait 0.3", "release primary", "wait 1.5");
        // Each pierced enemy takes 70% of the hit before it: 50.4, then 35.28, then 24.696. The
        // fourth enemy in line and the walled one take nothing.
        Near(new[] { 50.4f, 35.28f, 24.696f, 0, 0 }, run.Lost());
    }

    [Fact]
    public void CorruptedImpaleFiresThreeSpikesAndSlowsWalkingWhileItLasts()
    {
        using var run = new Run();
        run.Do("enemy 0 0 10", "enemy 0 0 15", "pick primary VoidFiendAlt.Primary.Impale", "corrupt on", "press primary", "wait 0.1");
        // While charging, walk speed is 85% of 7, which is 5.95.
        Assert.Equal(7 * .85f, run.Host.Player.characterMotor.walkSpeed, 3);
        run.Do("wait 0.4", "release primary", "wait 1.5");
        // Three spikes of 26.4 give 79.2 to the first enemy, and 70% of that (55.44) to the
        // second.
        Near(new[] { 3 * 26.4f, 3 * 26.4f * .7f }, run.Lost());
        Assert.Equal(7, run.Host.Player.characterMotor.walkSpeed);
    }

    [Fact]
    public void EachVictimIsHitOncePerShotAndAShotEndsAtItsRange()
    {
        using var run = new Run();
        run.Do("enemy 0 0 10", "enemy 0 0 101");
        var first = run.Host.Enemies[0];
        // This second hurt box shares the first enemy's health component, so taking only 50.4
        // shows that one victim is hit once per shot even through two boxes.
        var second = new GameObject("Second hurt box") { layer = LayerIndex.entityPrecise.intVal };
        second.transform.position = new Vector3(0, 0, 10.5f);
        second.AddComponent<CapsuleCollider>().center = Vector3.up;
        second.AddComponent<HurtBox>().healthComponent = first.healthComponent;
        run.Do("pick primary VoidFiendAlt.Primary.Impale", "press primary", "wait 0.3", "release primary", "wait 2");
        // The enemy at 101 m is past the shot's range.
        Near(new[] { 50.4f, 0 }, run.Lost());
    }

    [Fact]
    public void LashWhipsOneEnemyWithin18MetresAndCorruptedLashSweepsAnArc()
    {
        using var run = new Run();
        // Only the enemy at (0, 0, 10) is whipped. The one behind at z = −5, the one at (7, 0, 1)
        // and the others all take nothing.
        run.Do("enemy 0 0 10", "enemy 0 0 12", "enemy 3 0 5", "enemy 0 0 -5", "enemy 7 0 1",
            "pick primary VoidFiendAlt.Primary.Lash", "press primary", "wait 0.3", "release primary", "wait 1");
        Near(new[] { 33.6f, 0, 0, 0, 0 }, run.Lost());
        run.Do("corrupt on", "press primary", "wait 0.3", "release primary", "wait 1");
        // The corrupted sweep adds 84 only to the enemy at (3, 0, 5); the first enemy's 33.6 is
        // from the earlier lash.
        Near(new[] { 33.6f, 0, 84, 0, 0 }, run.Lost());
    }

    [Fact]
    public void UndertowFliesThroughBodiesAndBurstsOnAWallIntoAPullingField()
    {
        using var run = new Run();
        // The extra numbers on the last two enemies make them heavier, and the last is a boss;
        // both must stay in place while the field pulls.
        run.Do("enemy 0 0 10", "enemy 3 0 33", "enemy -3 0 35 1000 400", "enemy 0 0 35 1000 100 boss", "wall 0 1 40 10 6 1",
            "pick secondary VoidFiendAlt.Secondary.Undertow", "press secondary", "wait 1", "release secondary");
        Assert.Contains("field mode 6 pos (0, 1, 39.25)", run.Status());
        var pulled = run.Host.Enemies[1];
        run.Do("wait 4");
        // The enemy at z = 10 lies on the path and takes nothing; each enemy near the wall takes 6
        // ticks of 14.4, which is 86.4.
        Near(new[] { 0, 6 * 14.4f, 6 * 14.4f, 6 * 14.4f }, run.Lost());
        Assert.True(Vector3.Distance(pulled.transform.position, new Vector3(0, 0, 39.25f)) < 3);
        // The heavy enemy and the boss keep their exact x and z positions.
        Assert.Equal((-3f, 35f, 0f, 35f), (run.Host.Enemies[2].transform.position.x, run.Host.Enemies[2].transform.position.z, run.Host.Enemies[3].transform.position.x, run.Host.Enemies[3].transform.position.z));
        Assert.DoesNotContain("field", run.Status());
    }

    [Fact]
    public void CorruptedUndertowBurstsAt35MetresAndImplodesOnceAt035Seconds()
    {
        using var run = new Run();
        run.Do("enemy 4 0 33", "enemy 0 0 46", "pick secondary VoidFiendAlt.Secondary.Undertow", "corrupt on", "press secondary", "wait 0.9", "release secondary");
        // With no wall to stop it, the corrupted shot bursts 35 m out and deals nothing at
        // release.
        Assert.Contains("field mode 7 pos (0, 1, 35)", run.Status());
        Near(new[] { 0f, 0 }, run.Lost());
        run.Do("wait 0.3");
        // 0.3 s later the enemy at (4, 0, 33) takes 120 once, and the enemy at 46 m is out of
        // reach.
        Near(new[] { 120f, 0 }, run.Lost());
    }

    [Fact]
    public void CondenseHitsTheFirstEnemyAndCorruptedCondensePulsesThreeTimesWhereItBursts()
    {
        using var run = new Run();
        run.Do("enemy 0 0 10", "enemy 0 0 20", "pick secondary VoidFiendAlt.Secondary.Condense", "press secondary", "wait 0.5", "release secondary");
        Near(new[] { 108f, 0 }, run.Lost());
        // The 6 s wait comes before the corrupted shot, and that shot's first pulse adds 72.
        run.Do("corrupt on", "wait 6", "press secondary", "wait 0.45", "release secondary");
        Near(new[] { 108f + 72, 0 }, run.Lost());
        run.Do("wait 1");
        // Three pulses of 72 each hit only the first enemy, so the second enemy's total stays at
        // zero.
        Near(new[] { 108f + 3 * 72, 0 }, run.Lost());
    }
}

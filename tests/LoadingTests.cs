/*
 * Checks how the plugin loads. Each of the four skill families should keep the game's own skill
 * first, then the slot's two alternates in a fixed order, and the log should carry the version
 * line, the audit summary and the shader notice. A second test removes the body prefab from the
 * Addressables catalog before content loads and expects loading to fail with one exact message.
 */
using System;
using System.Linq;
using RoR2;
using UnityEngine.AddressableAssets;
using Xunit;

public class LoadingTests
{
    [Fact]
    public void EachFamilyHoldsItsOriginalThenTheSlotsTwoAlternatesAndTheAuditPasses()
    {
        using var run = new Run();
        var locator = run.Host.Player.skillLocator;
        var slots = new[] { locator.primary, locator.secondary, locator.utility, locator.special };
        string[][] expected =
        {
            new[] { "VoidSurvivor.Primary", "VoidFiendAlt.Primary.Impale", "VoidFiendAlt.Primary.Lash" },
            new[] { "VoidSurvivor.Secondary", "VoidFiendAlt.Secondary.Undertow", "VoidFiendAlt.Secondary.Condense" },
            new[] { "VoidSurvivor.Utility", "VoidFiendAlt.Utility.Displace", "VoidFiendAlt.Utility.Breach" },
            new[] { "VoidSurvivor.Special", "VoidFiendAlt.Special.Quarantine", "VoidFiendAlt.Special.Unleash" },
        };
        for (int i = 0; i < 4; i++)
            Assert.Equal(expected[i], slots[i].skillFamily.variants.Select(v => v.skillDef.skillName));
        Assert.Contains("Void Fiend Alternates 0.1.0; immutable balance spec-1.0-r1", run.Log);
        Assert.Contains("Catalog audit: 8 alternate choices, 16 states; original family entries preserved.", run.Log);
        Assert.Contains("Effect shader ready", run.Log);
    }

    [Fact]
    public void ContentLoadingWithoutTheBodyPrefabFailsWithTheCodesMessage()
    {
        // The beforeContent hook runs before content loads, so the body address is gone by the
        // time the lookup happens and the Run constructor throws.
        var error = Assert.Throws<InvalidOperationException>(() => new Run(beforeContent: () => Addressables.Catalog.Remove(Game.BodyAddress)));
        Assert.Equal("VoidSurvivorBody missing: unsupported game content.", error.Message);
    }
}

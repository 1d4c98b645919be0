/*
 * Hooks corrupted-mode entry and exit so alternate skills swap to their paired variants, and
 * carries special-slot stock and recharge time across the swap. Each hook snapshots the special
 * slot, calls the original method, then restores.
 */
namespace VoidFiendAlternates;

using EntityStates.VoidSurvivor.CorruptMode;
using Hooks = On.EntityStates.VoidSurvivor.CorruptMode.CorruptMode; using RoR2;

internal static class Pairing
{
    /// <summary>
    /// Uninstall must remove these same handlers so the hooks do not outlive the plugin.
    /// </summary>
    internal static void Install(){Hooks.OnEnter+=Enter;Hooks.OnExit+=Exit;}
    internal static void Uninstall(){Hooks.OnEnter-=Enter;Hooks.OnExit-=Exit;}
    /// <summary>
    /// A slot whose base skill is an alternate gets column 1 of its Registry row; a null slot or a
    /// vanilla skill keeps the game's override.
    /// </summary>
    private static RoR2.Skills.SkillDef Pair(GenericSkill slot,RoR2.Skills.SkillDef vanilla)=>slot?.baseSkill is AlternateSkillDef a?Registry.Defs[(int)a.choice,1]:vanilla;
    private static void Enter(Hooks.orig_OnEnter orig,CorruptMode self){var skills=self.outer.GetComponent<SkillLocator>();var before=new StockSnapshot(skills?.special);if(skills){self.primaryOverrideSkillDef=Pair(skills.primary,self.primaryOverrideSkillDef);self.secondaryOverrideSkillDef=Pair(skills.secondary,self.secondaryOverrideSkillDef);self.utilityOverrideSkillDef=Pair(skills.utility,self.utilityOverrideSkillDef);self.specialOverrideSkillDef=Pair(skills.special,self.specialOverrideSkillDef);}orig(self);before.Restore();}
    private static void Exit(Hooks.orig_OnExit orig,CorruptMode self){var skills=self.outer.GetComponent<SkillLocator>();var before=new StockSnapshot(skills?.special);orig(self);before.Restore();}
    private readonly struct StockSnapshot
    {
        private readonly GenericSkill slot;private readonly AlternateSkillDef before;private readonly int stock;private readonly float clock;
        internal StockSnapshot(GenericSkill slot){this.slot=slot;before=slot?slot.skillDef as AlternateSkillDef:null;stock=slot?slot.stock:0;clock=slot?slot.rechargeStopwatch:0;}
        /// <summary>
        /// Restores only when the snapshot held an alternate in slot 3 or higher and the slot still
        /// has the same choice after the transition. Stock is clamped to the new maximum, so 3
        /// saved charges against a maximum of 2 restore as 2.
        /// </summary>
        internal void Restore(){if(!slot||!before||Balance.Slot(before.choice)<3)return;if(slot.skillDef is not AlternateSkillDef a||a.choice!=before.choice)return;slot.stock=Balance.ClampStock(stock,slot.maxStock);slot.rechargeStopwatch=clock;Telemetry.Event(before.choice,a.corrupted,"transform-stock",stock);}
    }
}

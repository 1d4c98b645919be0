/*
 * Creates sixteen alternate skill definitions, an uncorrupted and a corrupted one for each of
 * eight choices, and appends the uncorrupted ones to the prefab's four skill families, two per
 * slot. Build snapshots each family's existing variants before appending anything. Audit later
 * checks against that snapshot, so Build must run first. Each definition also gets its own
 * reserved damage type, stored at the same [choice, corrupt] index in Tags. The definitions and
 * their state types go into the content pack before visuals and projectiles are built.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VoidFiendAlternates
{
    internal static class Registry
    {
        /// <summary>
        /// Indexed [choice, corrupt]. Choice 0-7 selects the alternate, and choice / 2 gives its
        /// slot, from 0 for primary through 3 for special. Corrupt 1 marks the corrupted form.
        /// </summary>
        internal static readonly AlternateSkillDef[,] Defs = new AlternateSkillDef[8, 2];
        internal static readonly DamageAPI.ModdedDamageType[,] Tags = new DamageAPI.ModdedDamageType[8, 2];
        static SkillFamily[] families;
        /// <summary>
        /// Skill defs of each family as they stood before Build appended anything; Audit requires
        /// every one to still be present.
        /// </summary>
        static SkillDef[][] originals;

        internal static void Build(ContentPack pack, GameObject prefab)
        {
            SkillLocator loc = prefab.GetComponent<SkillLocator>();
            // This order fixes what choice / 2 and the slot index in the family loop refer to.
            GenericSkill[] roots = { loc.primary, loc.secondary, loc.utility, loc.special };
            families = roots.Select(x => x.skillFamily).ToArray();
            originals = families.Select(f => f.variants.Select(v => v.skillDef).ToArray()).ToArray();
            // The row is the choice and the column is the corrupt flag. The table supplies each
            // definition's activation state and, once flattened, the pack's entity state types.
            Type[,] states = new[,] {
                { typeof(Impale), typeof(CorruptedImpale) }, { typeof(Lash), typeof(CorruptedLash) },
                { typeof(Undertow), typeof(CorruptedUndertow) }, { typeof(Condense), typeof(CorruptedCondense) },
                { typeof(Displace), typeof(CorruptedDisplace) }, { typeof(Breach), typeof(CorruptedBreach) },
                { typeof(Quarantine), typeof(CorruptedQuarantine) }, { typeof(Unleash), typeof(CorruptedUnleash) }
            };
            string[] descriptions = {
                "Pierce three enemies for <style=cIsDamage>420% / 294% / 205.8%</style> damage. 1.0 proc per target; 100m range; 0.8s cycle. <style=cIsVoid>CORRUPTED:</style> Three 220% spikes, 70% retained per pierce; 0.55 proc per hit; 65m range; 0.5s burst; 85% walking speed.",
                "Whip one enemy for <style=cIsDamage>280%</style> damage. 18m reach; 1.0 proc; 0.5s cycle. <style=cIsVoid>CORRUPTED:</style> Sweep a 100° arc to 8m for 700% per enemy; 0.60 proc; 0.4s cycle.",
                "Create an 8m pulling field: six <style=cIsDamage>120%</style> pulses over 3 seconds; 0.20 proc per pulse. 7s recharge. <style=cIsVoid>CORRUPTED:</style> Pull for 0.35s then implode once for 1000% in 10m; 1.0 proc. Bosses resist the pull.",
                "Fire one precise <style=cIsDamage>900%</style> bolt; 70m range; 1.0 proc. 6s recharge. <style=cIsVoid>CORRUPTED:</style> Anchor three 600% pulses at the impact point, 0.25s apart; 3m radius; 0.50 proc each. Moving targets can escape.",
                "<style=cIsUtility>Agile.</style> Store two collision-safe 12m blinks. 7s recharge per stock. Protection only during traversal, at most 0.12s; no cleanse. <style=cIsVoid>CORRUPTED:</style> Blink 16m, dealing 200% along the actual path once per enemy; 0.50 proc.",
                "<style=cIsUtility>Agile.</style> Blast enemies at departure for <style=cIsDamage>400%</style> in 6m and leap backward/upward. <style=cIsVoid>CORRUPTED:</style> Leap forward and impact for 800% in 8m. 1.0 proc; 8s recharge; at most 0.35s opening protection. Momentum scales 0.75–1.5× with movement speed.",
                "<style=cIsUtility>Agile.</style> Gain barrier equal to <style=cIsHealing>25% maximum health + shield</style>; vent 25 corruption, respecting its floor. <style=cIsVoid>CORRUPTED:</style> Also blast for 600% in 8m; 0.50 proc. 10s recharge. <style=cIsUtility>Shared stock and recharge do not reset on transformation.</style>",
                "<style=cIsUtility>Agile.</style> Channel for 0.6s, then gain <style=cIsVoid>35 corruption</style>. <style=cIsVoid>CORRUPTED:</style> Wind up 0.5s, blast for 2400% in 12m with 1.0 proc, then vent 35 corruption. 12s recharge. Stock is spent on activation, including canceled channels. <style=cIsUtility>Shared stock and recharge do not reset on transformation.</style>"
            };
            for (int choice = 0; choice < 8; choice++)
            {
                for (int corrupt = 0; corrupt < 2; corrupt++)
                {
                    AlternateSkillDef skill = ScriptableObject.CreateInstance<AlternateSkillDef>();
                    skill.choice = (Skill)choice;
                    skill.corrupted = corrupt == 1;
                    // For example, choice 5 with corrupt 1 falls in slot 5 / 2 = 2, so its name
                    // starts with VoidFiendAlt.Utility. and ends with .Corrupted.
                    skill.name = "VoidFiendAlt." + new[] { "Primary", "Secondary", "Utility", "Special" }[choice / 2] + "." +
                        (Skill)choice + (corrupt == 1 ? ".Corrupted" : "");
                    skill.skillName = skill.name;
                    skill.skillNameToken = skill.skillName + ".NAME";
                    skill.skillDescriptionToken = skill.skillName + ".DESC";
                    LanguageAPI.Add(skill.skillNameToken, (corrupt == 1 ? "Corrupted " : "") + ((Skill)choice).ToString());
                    // Both forms share one description because descriptions is indexed by choice
                    // only, and each entry covers the corrupted form as well.
                    LanguageAPI.Add(skill.skillDescriptionToken, descriptions[choice]);
                    // Borrows the state machine of the slot's first existing variant, so the
                    // alternate runs on the same machine as that slot's other skills.
                    skill.activationStateMachineName = roots[choice / 2].skillFamily.variants[0].skillDef.activationStateMachineName;
                    skill.activationState = new SerializableEntityStateType(states[choice, corrupt]);
                    // Choice 4 holds two stocks; every other choice holds one.
                    skill.baseMaxStock = choice == 4 ? 2 : 1;
                    skill.baseRechargeInterval = Balance.Cooldowns[choice];
                    skill.rechargeStock = 1;
                    // Choices 0 and 1, the primary slot, neither require nor spend stock. Every
                    // other choice spends one per use.
                    skill.requiredStock = choice >= 2 ? 1 : 0;
                    skill.stockToConsume = choice >= 2 ? 1 : 0;
                    // Choices 6 and 7 keep their stock and recharge when the definition is
                    // reassigned, and SaveBridge persists only those two.
                    skill.fullRestockOnAssign = choice < 6;
                    skill.dontAllowPastMaxStocks = true;
                    skill.resetCooldownTimerOnUse = false;
                    skill.beginSkillCooldownOnSkillEnd = false;
                    skill.isCombatSkill = choice != 4;
                    // Choices 0-3 stop sprinting when used, but only choices 0 and 1 are
                    // interrupted by sprinting.
                    skill.cancelSprintingOnActivation = choice < 4;
                    skill.canceledFromSprinting = choice < 2;
                    skill.mustKeyPress = choice >= 2;
                    skill.interruptPriority = InterruptPriority.Any;
                    skill.icon = Visuals.Icon((Skill)choice, corrupt == 1);
                    // True only for choices 2 and 3, the secondary slot.
                    skill.autoHandleLuminousShot = choice / 2 == 1;
                    Defs[choice, corrupt] = skill;
                    Tags[choice, corrupt] = DamageAPI.ReserveDamageType();
                }
            }
            for (int slot = 0; slot < 4; slot++)
            {
                List<SkillFamily.Variant> variants = new List<SkillFamily.Variant>(families[slot].variants);
                for (int corrupt = 0; corrupt < 2; corrupt++)
                {
                    // The second index is fixed at 0, and the corrupt counter picks the slot's
                    // first or second choice. Each family therefore gains two uncorrupted
                    // variants, and no corrupted definition is added to a family.
                    SkillDef skill = Defs[slot * 2 + corrupt, 0];
                    variants.Add(new SkillFamily.Variant
                    {
                        skillDef = skill,
                        viewableNode = new ViewablesCatalog.Node(skill.skillNameToken, false, null)
                    });
                }
                // Copying into a longer array keeps the existing variants at their positions,
                // ahead of the new ones.
                families[slot].variants = variants.ToArray();
            }
            // All sixteen definitions are registered, corrupted ones included, although only eight
            // were added to families.
            pack.skillDefs.Add(Defs.Cast<SkillDef>().ToArray());
            pack.entityStateTypes.Add(states.Cast<Type>().ToArray());
            Visuals.Build(pack);
            Projectiles.Build(pack);
        }

        internal static void Audit()
        {
            // Throws if any variant captured in originals is no longer in its family. Both arrays
            // are null until Build has run.
            for (int i = 0; i < 4; i++)
                if (originals[i].Any(x => !families[i].variants.Any(v => v.skillDef == x)))
                    throw new InvalidOperationException("Vanilla family entry removed");
            Plugin.Log("Catalog audit: 8 alternate choices, 16 states; original family entries preserved. Game " +
                RoR2Application.GetBuildId());
        }
    }
}

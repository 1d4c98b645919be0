namespace VoidFiendAlternates;

using R2API;
using RoR2;

internal static partial class Combat
{
    /// <summary>
    /// The damage type of a hit from this skill: it carries the reserved damage type of the skill
    /// def, Registry.Tags[choice, corrupted ? 1 : 0].
    /// </summary>
    internal static DamageTypeCombo Type(Skill s,bool corrupted=false){var t=new DamageTypeCombo();t.AddModdedDamageType(Registry.Tags[(int)s,corrupted?1:0]);return t;}
}

/*
 * Runs the shared state behind Impale, Lash, Undertow, Condense, Quarantine, Unleash and Displace,
 * and subclasses choose the variant through Choice and Corrupted. On entry it scales the cycle
 * duration from Balance by attack speed and reads muzzle and animation names from the game's
 * FireHandBeam state. FixedUpdate calls Commit once at CommitTime, or three times on a burst
 * schedule for corrupted Impale, and returns to the main state once the duration has elapsed.
 * Commit plays the cast sound on every peer but applies projectiles, area damage, bullets, barrier
 * and corruption changes only on the server.
 */
using EntityStates;
using EntityStates.VoidSurvivor.Weapon;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace VoidFiendAlternates
{
    public abstract class AlternateState : BaseSkillState
    {
        /// <summary>
        /// Burst shot times in seconds before attack-speed scaling.
        /// </summary>
        private static readonly float[] BurstTimes = { .05f, .17f, .29f };
        protected float duration;
        /// <summary>
        /// Set once Commit has run. After that, releasing the primary button no longer cancels the
        /// state.
        /// </summary>
        protected bool committed;
        /// <summary>
        /// Number of burst shots already fired, from 0 to 3.
        /// </summary>
        private int shots;
        /// <summary>
        /// Kept so OnExit removes exactly the modifier this state added.
        /// </summary>
        private CharacterMotor.WalkSpeedPenaltyModifier walkPenalty;
        protected Ray aim;
        /// <summary>
        /// Stays null when FireHandBeam names no muzzle; Commit then aims from the camera ray.
        /// </summary>
        private Transform muzzle;

        protected abstract Skill Choice { get; }
        protected virtual bool Corrupted { get { return false; } }

        public override void OnEnter()
        {
            base.OnEnter();
            aim = GetAimRay();
            duration = Balance.Scaled(Balance.Cycle(Choice, Corrupted), attackSpeedStat);
            StartAimMode(2f, false);
            // The FireHandBeam instance is only read for its configured fields and is never
            // entered.
            FireHandBeam source = EntityStateCatalog.InstantiateState(typeof(FireHandBeam)) as FireHandBeam;
            if (source != null && !string.IsNullOrEmpty(source.muzzle)) muzzle = FindModelChild(source.muzzle);
            if (source != null && !string.IsNullOrEmpty(source.animationStateName))
                PlayAnimation(source.animationLayerName, source.animationStateName, source.animationPlaybackRateParam, duration);
            // Corrupted Impale slows walking by 0.15 while the state lasts.
            if (Choice == Skill.Impale && Corrupted && characterMotor)
                walkPenalty = characterMotor.AddWalkSpeedPenalty(.15f);
            if (NetworkServer.active) Telemetry.Event(Choice, Corrupted, "activation", attackSpeedStat);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Impale and Lash, the enum values up to Lash, are primaries. The authority cancels
            // them if the button is released before the first commit.
            if (Choice <= Skill.Lash && !committed && isAuthority && inputBank && !inputBank.skill1.down)
            {
                outer.SetNextStateToMain();
                return;
            }
            if (Choice == Skill.Impale && Corrupted)
            {
                // A while loop lets a single tick fire every shot whose scaled time has already
                // passed.
                while (shots < 3 && fixedAge >= Balance.Scaled(BurstTimes[shots], attackSpeedStat))
                {
                    Commit();
                    shots++;
                    committed = true;
                }
            }
            else if (!committed && fixedAge >= CommitTime)
            {
                // The flag is set before Commit so a commit happens only once per activation.
                committed = true;
                Commit();
            }
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Impale commits after a scaled 0.2 s and Lash at 35% of the duration, so a 1.0 s Lash
        /// hits at 0.35 s. The remaining skills commit when the full duration is reached.
        /// </summary>
        protected virtual float CommitTime { get { return Choice == Skill.Impale ? Balance.Scaled(.2f, attackSpeedStat) : Choice == Skill.Lash ? duration * .35f : duration; } }

        protected virtual void Commit()
        {
            Visuals.CastSound(gameObject, Choice, Corrupted);
            if (!NetworkServer.active) return;
            // The aim is read again at commit time. With a muzzle, the shot leaves the muzzle
            // toward the point AimPoint picks within 100 units.
            aim = GetAimRay();
            if (muzzle)
            {
                Vector3 target = Combat.AimPoint(aim, 100f);
                aim = new Ray(muzzle.position, (target - muzzle.position).normalized);
            }
            float damage = characterBody.damage * Balance.Damage(Choice, Corrupted), proc = Balance.Proc(Choice, Corrupted);
            switch (Choice)
            {
                case Skill.Impale:
                    // Projectile modes come in pairs, even for controlled and odd for corrupted,
                    // which matches the colour test in Visuals.ProjectileShape.
                    Projectiles.Fire(characterBody, Corrupted ? 1 : 0, aim, damage, RollCrit());
                    break;
                case Skill.Condense:
                    Projectiles.Fire(characterBody, Corrupted ? 3 : 2, aim, damage, RollCrit());
                    break;
                case Skill.Undertow:
                    Projectiles.Fire(characterBody, Corrupted ? 5 : 4, aim, damage, RollCrit());
                    break;
                case Skill.Lash:
                    if (Corrupted)
                    {
                        // Corrupted Lash sweeps an 8-unit area in the aim direction instead of
                        // firing a bullet.
                        Combat.Area(characterBody, aim.origin, 8f, damage, proc, Choice, true, aim.direction);
                        Visuals.Emit(aim.origin, aim.GetPoint(8f), 8f, VisualKind.Sweep, .18f, true);
                    }
                    else
                    {
                        Vector3 end = aim.GetPoint(18f);
                        // Controlled Lash is one 18-unit bullet of radius 0.6 with no falloff,
                        // stopped by world or entity hitboxes.
                        new BulletAttack {
                            owner = gameObject, weapon = gameObject, origin = aim.origin, aimVector = aim.direction, bulletCount = 1,
                            damage = damage, procCoefficient = proc, isCrit = RollCrit(), maxDistance = 18f, radius = .6f,
                            smartCollision = true, falloffModel = BulletAttack.FalloffModel.None,
                            damageType = Combat.Type(Choice, false), stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask
                        }.Fire();
                        // The tendril's end point comes from AimPoint limited to 18 units.
                        end = Combat.AimPoint(aim, 18f);
                        Visuals.Emit(aim.origin, end, 1f, VisualKind.Tendril, .15f, false);
                    }
                    break;
                case Skill.Quarantine:
                    float before = healthComponent.barrier;
                    // Barrier grows by 25% of full combined health. The telemetry records the
                    // change actually observed.
                    healthComponent.AddBarrier(.25f * healthComponent.fullCombinedHealth);
                    Telemetry.Event(Choice, Corrupted, "barrier", healthComponent.barrier - before);
                    if (Corrupted) Combat.Area(characterBody, characterBody.corePosition, 8f, damage, proc, Choice, true);
                    // Quarantine drains 25 corruption.
                    Meter(-25f);
                    Visuals.Emit(characterBody.corePosition, characterBody.corePosition, Corrupted ? 8f : 1.5f, VisualKind.Shell, .25f, Corrupted);
                    break;
                case Skill.Unleash:
                    if (Corrupted) Combat.Area(characterBody, characterBody.corePosition, 12f, damage, proc, Choice, true);
                    // Controlled Unleash adds 35 corruption and corrupted Unleash removes 35.
                    Meter(Corrupted ? -35 : 35);
                    Visuals.Emit(characterBody.corePosition, characterBody.corePosition, Corrupted ? 12f : 1.5f, VisualKind.Ring, .25f, Corrupted);
                    break;
            }
        }

        /// <summary>
        /// Balance.Meter turns the current level, delta and the controller's bounds into a target
        /// level. Adding target minus current moves the meter there, and the logged value is the
        /// change that actually took effect.
        /// </summary>
        private void Meter(float delta)
        {
            VoidSurvivorController controller = GetComponent<VoidSurvivorController>();
            if (controller)
            {
                float previous = controller.corruption;
                controller.AddCorruption(Balance.Meter(previous, delta, controller.minimumCorruption, controller.maxCorruption) - previous);
                Telemetry.Event(Choice, Corrupted, "corruption", controller.corruption - previous);
            }
        }

        public override void OnExit()
        {
            // The penalty is removed only if one was added and the motor still exists.
            if (walkPenalty != null && characterMotor) characterMotor.RemoveWalkSpeedPenalty(walkPenalty);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }
    }

    public class Impale : AlternateState
    {
        protected override Skill Choice { get { return Skill.Impale; } }
    }

    public sealed class CorruptedImpale : Impale
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Lash : AlternateState
    {
        protected override Skill Choice { get { return Skill.Lash; } }
    }

    public sealed class CorruptedLash : Lash
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Undertow : AlternateState
    {
        protected override Skill Choice { get { return Skill.Undertow; } }
    }

    public sealed class CorruptedUndertow : Undertow
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Condense : AlternateState
    {
        protected override Skill Choice { get { return Skill.Condense; } }
    }

    public sealed class CorruptedCondense : Condense
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Quarantine : AlternateState
    {
        protected override Skill Choice { get { return Skill.Quarantine; } }
    }

    public sealed class CorruptedQuarantine : Quarantine
    {
        protected override bool Corrupted { get { return true; } }
    }
}

/*
 * Defines the Unleash and Displace variants of AlternateState and a standalone Breach leap state.
 * Each Corrupted subclass only switches the Corrupted flag on. Displace replaces Commit to blink
 * the body on the server along the aim direction on the first tick. Breach launches the body with
 * a single force on entry and holds HiddenInvincibility on the server for up to 0.35 seconds. In
 * its corrupted form it checks every physics tick for a wall, enemy, landing or timeout to set off
 * one impact blast, and the authority leaves the state on landing or timeout.
 */
using EntityStates;
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace VoidFiendAlternates
{
    public class Unleash : AlternateState
    {
        protected override Skill Choice { get { return Skill.Unleash; } }
    }

    public sealed class CorruptedUnleash : Unleash
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Displace : AlternateState
    {
        protected override Skill Choice { get { return Skill.Displace; } }
        /// <summary>
        /// A zero commit time makes the base FixedUpdate run Commit on the first tick, instead of
        /// at the end of the cycle as the base default does for skills other than Impale and Lash.
        /// </summary>
        protected override float CommitTime { get { return 0f; } }

        protected override void Commit()
        {
            // The sound plays on every peer, as in the base Commit; only the server moves the body.
            Visuals.CastSound(gameObject, Choice, Corrupted);
            if (!NetworkServer.active) return;
            Vector3 start = transform.position;
            // Blink reach is 16 units when corrupted and 12 when controlled.
            Vector3 end = Combat.BlinkEndpoint(characterBody, GetAimRay().direction, Corrupted ? 16f : 12f);
            // A blink shorter than 0.01 units (squared length 0.0001) is skipped, so no teleport
            // or path damage happens. The effect still plays.
            if ((end - start).sqrMagnitude > .0001f)
            {
                TeleportHelper.TeleportGameObject(gameObject, end);
                // Only the corrupted blink deals damage along the path it crossed.
                if (Corrupted) Combat.Path(characterBody, start, end);
            }
            Visuals.Emit(start, end, 1f, VisualKind.Tear, .18f, Corrupted);
        }
    }

    public sealed class CorruptedDisplace : Displace
    {
        protected override bool Corrupted { get { return true; } }
    }

    public class Breach : BaseSkillState
    {
        /// <summary>
        /// Seconds spent in the state, advanced by one fixed step per tick.
        /// </summary>
        private float flight;
        /// <summary>
        /// Time for the full ballistic arc up to 8 units and back down to launch height.
        /// </summary>
        private float maxFlight;
        /// <summary>
        /// Stops the corrupted impact blast from firing more than once.
        /// </summary>
        private bool impacted;
        /// <summary>
        /// Tracks whether this state still holds the invincibility buff it added, so it is removed
        /// exactly once.
        /// </summary>
        private bool protectedTravel;
        /// <summary>
        /// Core position from the previous tick; it gives the start of the wall linecast.
        /// </summary>
        private Vector3 previous;

        protected virtual bool Corrupted { get { return false; } }

        public override void OnEnter()
        {
            base.OnEnter();
            previous = characterBody.corePosition;
            Vector3 direction = GetAimRay().direction;
            // The aim is flattened to horizontal. Looking straight up or down leaves an almost
            // zero vector, so the facing direction is used instead.
            direction.y = 0;
            if (direction.sqrMagnitude < .001f) direction = characterDirection.forward;
            direction.Normalize();
            float speed = Balance.LaunchScale(moveSpeedStat, characterBody.baseMoveSpeed);
            // Launch speed to reach 8 units height, v = sqrt(2gh); for example, with |g| = 30, v =
            // sqrt(480) ≈ 21.9.
            float vertical = Mathf.Sqrt(2f * Mathf.Abs(Physics.gravity.y) * 8f);
            // Rise plus fall time, 2v/g; with the numbers above, 2 × 21.9 / 30 ≈ 1.46 s.
            maxFlight = (2f * vertical) / Mathf.Abs(Physics.gravity.y);
            if (NetworkServer.active && characterMotor)
            {
                PhysForceInfo force = PhysForceInfo.Create();
                // Dividing by maxFlight ties the horizontal push to the arc's duration. The
                // corrupted leap goes forward with factor 22, the controlled one backward with
                // factor 10, both times the LaunchScale speed factor.
                force.force = direction * (Corrupted ? 22f : -10f) / maxFlight * speed + Vector3.up * vertical;
                force.massIsOne = true;
                force.resetVelocity = true;
                force.ignoreGroundStick = true;
                healthComponent.TakeDamageForce(force);
            }
            if (NetworkServer.active)
            {
                // Buffs are applied only on the server. protectedTravel records the add so
                // EndProtection can pair it with one removal.
                characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
                protectedTravel = true;
                // The controlled leap deals its 6-unit, 4× damage burst at the takeoff point. The
                // corrupted leap saves its blast for impact.
                if (!Corrupted) Combat.Area(characterBody, previous, 6f, damageStat * 4f, 1f, Skill.Breach, false);
                Telemetry.Event(Skill.Breach, Corrupted, "activation", speed);
            }
            Visuals.Emit(previous, previous, Corrupted ? 1f : 6f, VisualKind.Ring, .2f, Corrupted);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            flight += Time.fixedDeltaTime;
            // Protection lapses after 0.35 s even while still airborne.
            if (flight >= .35f) EndProtection();
            if (Corrupted && !impacted && NetworkServer.active)
            {
                Vector3 current = characterBody.corePosition;
                // The linecast between the last two positions catches world geometry crossed
                // during this tick.
                bool hitWall = Physics.Linecast(previous, current, LayerIndex.world.mask, QueryTriggerInteraction.Ignore), hitEnemy = false;
                Collider[] buffer = Combat.Rent();
                HashSet<HealthComponent> seen = Combat.RentSet();
                // At most the rented buffer's length of colliders is reported. The loop stops at
                // the first hostile hurtbox.
                int found = Physics.OverlapSphereNonAlloc(current, 1f, buffer, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
                for (int i = 0; i < found; i++)
                {
                    HurtBox hit = buffer[i] ? buffer[i].GetComponent<HurtBox>() : null;
                    if (hit && Combat.Hostile(characterBody, hit.healthComponent)) { hitEnemy = true; break; }
                }
                // The buffer and set are returned before any branch, so every tick gives back what
                // it rented.
                Combat.Return(buffer, seen);
                // The 0.15 s grace period keeps the ground at takeoff from counting as a landing.
                bool grounded = flight > .15f && characterMotor && characterMotor.isGrounded;
                if (hitWall || hitEnemy || grounded || flight >= maxFlight)
                {
                    impacted = true;
                    EndProtection();
                    PhysForceInfo recover = PhysForceInfo.Create();
                    // The velocity is reset to its vertical part alone, which stops the horizontal
                    // flight at the impact point.
                    recover.force = Vector3.up * characterMotor.velocity.y;
                    recover.massIsOne = true;
                    recover.resetVelocity = true;
                    healthComponent.TakeDamageForce(recover);
                    // The impact blast has an 8-unit radius and deals 8× the body's damage.
                    Combat.Area(characterBody, current, 8f, characterBody.damage * 8f, 1f, Skill.Breach, true);
                    Visuals.Emit(current, current, 8f, VisualKind.Ring, .2f, true);
                }
                previous = current;
            }
            // The authority exits only on timeout or landing; a wall or enemy impact ends the
            // blast logic but not the state.
            if (isAuthority && (flight >= maxFlight || flight > .15f && characterMotor && characterMotor.isGrounded))
                outer.SetNextStateToMain();
        }

        private void EndProtection()
        {
            if (protectedTravel && NetworkServer.active && characterBody)
            {
                characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
                protectedTravel = false;
            }
        }

        /// <summary>
        /// OnExit also removes the buff, so an interrupted leap still loses its invincibility.
        /// </summary>
        public override void OnExit() { EndProtection(); base.OnExit(); }

        public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Skill; }
    }

    public sealed class CorruptedBreach : Breach
    {
        protected override bool Corrupted { get { return true; } }
    }
}

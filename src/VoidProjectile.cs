/*
 * Moves alternate-skill projectiles on the server and applies their damage, with behavior chosen
 * by mode. Direct and burst modes sweep a sphere forward each physics step and damage hostile
 * hurtboxes in distance order. They stop when they reach their hit limit, strike world geometry or
 * reach their range, and burst modes then spawn a field through Projectiles.Fire. Field modes stay
 * in place, may pull, and fire a fixed number of timed pulses before destroying themselves. Live
 * instances are listed in Active so SaveBridge can snapshot fields, and AlternateSkillDef tags
 * each skill definition with its choice and corrupted flag.
 */
using RoR2;
using RoR2.Projectile;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace VoidFiendAlternates
{
    public sealed class VoidProjectile : MonoBehaviour
    {
        internal static readonly HashSet<VoidProjectile> Active = new HashSet<VoidProjectile>();
        public int mode; // 0-2 direct, 3-5 burst, 6-8 fields
        ProjectileController controller;
        ProjectileDamage damage;
        CharacterBody owner;
        /// <summary>
        /// Victims already damaged. Each is hit at most once, and the count drives pierce falloff
        /// and the three-victim limit.
        /// </summary>
        readonly HashSet<HealthComponent> hit = new HashSet<HealthComponent>();
        /// <summary>
        /// Reused cast buffer. When a cast fills all 128 slots, the cast is repeated with
        /// SphereCastAll so that no hit is lost.
        /// </summary>
        readonly RaycastHit[] hits = new RaycastHit[128];
        float age, traveled;
        int pulse;
        bool ended;
        static readonly float[] Speeds = { 110, 130, 120, 95, 95, 95, 0, 0, 0 };
        static readonly float[] Ranges = { 100, 65, 70, 35, 40, 35, 0, 0, 0 };
        static readonly IComparer<RaycastHit> ByDistance =
            Comparer<RaycastHit>.Create((a, b) => a.distance.CompareTo(b.distance));

        void OnEnable() => Active.Add(this);
        void OnDisable() => Active.Remove(this);

        internal SaveBridge.FieldRecord Save()
        {
            if (mode < 6 || owner == null || ended) return null;
            return new SaveBridge.FieldRecord
            {
                Owner = SaveBridge.OwnerId(owner),
                Mode = mode,
                X = transform.position.x,
                Y = transform.position.y,
                Z = transform.position.z,
                Damage = damage.damage,
                Age = age,
                Pulse = pulse,
                Crit = damage.crit
            };
        }

        /// <summary>
        /// Because pulse starts from the saved count, Field skips the pulses that already fired.
        /// </summary>
        internal void RestoreClock(float savedAge, int savedPulse)
        {
            age = savedAge;
            pulse = savedPulse;
        }

        void Start()
        {
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            owner = controller.owner ? controller.owner.GetComponent<CharacterBody>() : null;
        }

        void FixedUpdate()
        {
            if (!NetworkServer.active || ended) return;
            if (!owner || !owner.healthComponent || !owner.healthComponent.alive) { End(); return; }
            age += Time.fixedDeltaTime;
            if (mode >= 6) { Field(); return; }
            float remaining = Speeds[mode] * Time.fixedDeltaTime;
            // Each step moves speed times the fixed step, but never past the range. At speed 110
            // with a 0.02s step and 99 of 100 already traveled, it moves min(2.2, 1) = 1.
            float distance = Mathf.Min(remaining, Ranges[mode] - traveled);
            Vector3 origin = transform.position, direction = transform.forward;
            // Modes 4 and 5 cast against the world layer only, so they end at geometry or at their
            // range.
            int mask = (int)LayerIndex.world.mask | (mode >= 4 ? 0 : (int)LayerIndex.entityPrecise.mask);
            int count = Physics.SphereCastNonAlloc(origin, .15f * 1.5f, direction, hits, distance, mask,
                QueryTriggerInteraction.Collide);
            RaycastHit[] candidates = hits;
            if (count == hits.Length)
            {
                candidates = Physics.SphereCastAll(origin, .15f * 1.5f, direction, distance, mask,
                    QueryTriggerInteraction.Collide);
                count = candidates.Length;
            }
            // Sorting nearest first makes pierce falloff and the three-victim stop follow the
            // order along the path.
            Array.Sort(candidates, 0, count, ByDistance);
            for (int i = 0; i < count; i++)
            {
                RaycastHit info = candidates[i];
                HurtBox hurt = info.collider.GetComponent<HurtBox>();
                if (hurt)
                {
                    HealthComponent victim = hurt.healthComponent;
                    if (!Combat.Hostile(owner, victim) || hit.Contains(victim)) continue;
                    // Mode 3 bursts at the first hostile it reaches, placed along the cast line
                    // from the origin.
                    if (mode == 3)
                    {
                        Impact(origin + direction * info.distance);
                        return;
                    }
                    // Modes 0 and 1 scale damage by Balance.Pierce of the number of victims
                    // already hit. Mode 1 uses a proc of 0.55 and every other mode uses 1.
                    Combat.Hit(owner, victim, info.point,
                        damage.damage * (mode < 2 ? Balance.Pierce(hit.Count) : 1),
                        mode == 1 ? .55f : 1, mode < 2 ? Skill.Impale : Skill.Condense, mode == 1,
                        damage.crit, gameObject, controller.procChainMask);
                    hit.Add(victim);
                    if (mode == 2 || hit.Count >= 3) { End(); return; }
                }
                else if ((LayerIndex.world.mask & (1 << info.collider.gameObject.layer)) != 0)
                {
                    // Backs off 0.02 from the surface, but never behind the origin, so the burst
                    // spawns in front of the wall.
                    Impact(origin + direction * Mathf.Max(0, info.distance - .02f));
                    return;
                }
            }
            traveled += distance;
            transform.position = origin + direction * distance;
            if (traveled >= Ranges[mode] - .001f) Impact(transform.position);
        }
        void Impact(Vector3 p)
        {
            if (ended) return;
            if (mode >= 3 && mode <= 5)
                Projectiles.Fire(owner, mode == 3 ? 8 : mode == 4 ? 6 : 7, new Ray(p, Vector3.forward),
                    damage.damage, damage.crit, controller.procChainMask);
            Visuals.Emit(p, p, .3f, VisualKind.Puncture, .12f, mode % 2 == 1);
            End();
        }
        void Field()
        {
            bool pulls = mode != 8, expressive = mode == 7;
            Skill kind = pulls ? Skill.Undertow : Skill.Condense;
            float radius = mode == 6 ? 8 : mode == 7 ? 10 : 3;
            // Modes 6 and 7 pull, and mode 6 starts pulling only once its age reaches 0.15.
            if (pulls && age >= (mode == 6 ? .15f : 0))
                Combat.Pull(owner, transform.position, radius, Time.fixedDeltaTime);
            int count = mode == 6 ? 6 : mode == 7 ? 1 : 3;
            // Fires every pulse whose Balance.PulseTime has passed, so more than one can fire in a
            // single step. The 1e-5 margin absorbs float error at the boundary.
            while (pulse < count && age + 1e-5f >= Balance.PulseTime(kind, expressive, pulse))
            {
                Combat.Area(owner, transform.position, radius, damage.damage, mode == 6 ? .2f : mode == 7 ? 1 : .5f,
                    kind, mode != 6);
                Visuals.Emit(transform.position, transform.position, radius, VisualKind.Ring, .15f, mode != 6);
                pulse++;
            }
            if (pulse >= count) End();
        }
        void End()
        {
            // The flag makes the destroy run only once, even if End is reached again.
            if (!ended) { ended = true; NetworkServer.Destroy(gameObject); }
        }
    }

    public sealed class AlternateSkillDef : SkillDef
    {
        public Skill choice;
        public bool corrupted;
    }
}

/*
 * Runs a set of alternate skills as entity states and draws their networked line effects.
 * AlternateState is the shared base: OnEnter fixes the skill's duration from Balance and attack
 * speed. FixedUpdate calls Commit once at CommitTime, or three times for corrupted Impale, then
 * returns to the main state when the duration ends. Commit plays the cast sound everywhere but
 * applies projectiles, hits, barrier and meter changes only on the server, reporting amounts
 * through Telemetry. Breach is a separate leap state. Visuals.Build must run before Emit can spawn
 * effects, and VoidEffect draws each spawned effect from its EffectData until it returns to the
 * pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EntityStates;
using EntityStates.VoidSurvivor.Weapon;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace VoidFiendAlternates;

/// <summary>
/// Subclasses only choose Choice and Corrupted; timing, cancelling and the per-skill Commit logic
/// all live here.
/// </summary>
public abstract class AlternateState : BaseSkillState
{
    /// <summary>
    /// Entry times for the three corrupted Impale shots, before attack-speed scaling through
    /// Balance.Scaled.
    /// </summary>
    private static readonly float[] BurstTimes = { .05f, .17f, .29f };
    protected float duration;
    /// <summary>
    /// Once set, releasing the primary button no longer cancels, and the single-shot path in
    /// FixedUpdate cannot fire again.
    /// </summary>
    protected bool committed;
    private int shots;
    /// <summary>
    /// Kept so OnExit removes exactly the modifier this state added.
    /// </summary>
    private CharacterMotor.WalkSpeedPenaltyModifier walkPenalty;
    protected Ray aim;
    private Transform muzzle;
    protected abstract Skill Choice { get; }
    protected virtual bool Corrupted => false;

    public override void OnEnter()
    {
        base.OnEnter();
        aim = GetAimRay();
        // Computed once on entry, so attack-speed changes during the skill do not change its
        // length.
        duration = Balance.Scaled(Balance.Cycle(Choice, Corrupted), attackSpeedStat);
        StartAimMode(2f);
        // The FireHandBeam instance is never entered; it only supplies muzzle, animation and layer
        // names to reuse.
        var beam = EntityStateCatalog.InstantiateState(typeof(FireHandBeam)) as FireHandBeam;
        if (beam != null && !string.IsNullOrEmpty(beam.muzzle)) muzzle = FindModelChild(beam.muzzle);
        if (beam != null && !string.IsNullOrEmpty(beam.animationStateName))
            PlayAnimation(beam.animationLayerName, beam.animationStateName, beam.animationPlaybackRateParam, duration, 0f);
        // Only corrupted Impale slows walking, and the modifier is held for removal in OnExit.
        if (Choice == Skill.Impale && Corrupted && characterMotor) walkPenalty = characterMotor.AddWalkSpeedPenalty(.15f);
        if (NetworkServer.active) Telemetry.Event(Choice, Corrupted, "activation", attackSpeedStat);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        // Relies on enum order: only Impale and Lash, the primaries, cancel when the primary button
        // is released before committing.
        if (Choice <= Skill.Lash && !committed && isAuthority && inputBank && !inputBank.skill1.down) { outer.SetNextStateToMain(); return; }
        if (Choice == Skill.Impale && Corrupted)
        {
            // A loop rather than an if, so when one tick passes several burst times at once, each
            // due shot still fires in that tick.
            while (shots < 3 && fixedAge >= Balance.Scaled(BurstTimes[shots], attackSpeedStat))
            {
                Commit();
                shots++;
                committed = true;
            }
        }
        else if (!committed && fixedAge >= CommitTime)
        {
            // The flag is set before Commit so the shot is recorded even if Commit returns early
            // on a client.
            committed = true;
            Commit();
        }
        // Only the authority ends the state; other peers follow the network state change.
        if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
    }

    /// <summary>
    /// Impale commits at 0.2 s scaled by attack speed, and Lash at 35% of duration, for example
    /// 0.35 s of a 1 s duration. Every other skill commits when its duration ends, unless a
    /// subclass overrides this, as Displace does with 0.
    /// </summary>
    protected virtual float CommitTime => Choice switch { Skill.Impale => Balance.Scaled(.2f, attackSpeedStat), Skill.Lash => duration * .35f, _ => duration };

    /// <summary>
    /// The sound plays on every peer; everything after the server check runs only on the server.
    /// </summary>
    protected virtual void Commit()
    {
        Visuals.CastSound(gameObject, Choice, Corrupted);
        if (!NetworkServer.active) return;
        // The aim is re-read at commit time, and with a muzzle the ray is re-rooted there,
        // pointing at Combat.AimPoint within 100 units so the shot heads toward the crosshair
        // target.
        aim = GetAimRay();
        if (muzzle)
        {
            var target = Combat.AimPoint(aim, 100f);
            aim = new Ray(muzzle.position, (target - muzzle.position).normalized);
        }
        // Damage is body damage times the Balance multiplier for this skill and variant.
        float damage = characterBody.damage * Balance.Damage(Choice, Corrupted);
        float proc = Balance.Proc(Choice, Corrupted);
        switch (Choice)
        {
            case Skill.Impale:
                // The integer picks a projectile for each skill and variant: 0 and 1 for Impale, 2
                // and 3 for Condense, 4 and 5 for Undertow, with the corrupted form always being
                // the odd one.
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
                    // Corrupted Lash is an 8-unit area hit at the muzzle that also receives the
                    // aim direction, drawn as a sweep reaching 8 units ahead.
                    Combat.Area(characterBody, aim.origin, 8f, damage, proc, Skill.Lash, true, aim.direction);
                    Visuals.Emit(aim.origin, aim.GetPoint(8f), 8f, VisualKind.Sweep, .32f, true);
                }
                else
                {
                    // Controlled Lash is a single hitscan tendril of 18 units range and 0.6 radius
                    // with no falloff, stopped by world geometry or precise entity hurtboxes.
                    new BulletAttack
                    {
                        owner = gameObject,
                        weapon = gameObject,
                        origin = aim.origin,
                        aimVector = aim.direction,
                        bulletCount = 1u,
                        damage = damage,
                        procCoefficient = proc,
                        isCrit = RollCrit(),
                        maxDistance = 18f,
                        radius = .6f,
                        smartCollision = true,
                        falloffModel = BulletAttack.FalloffModel.None,
                        damageType = Combat.Type(Choice),
                        stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask,
                    }.Fire();
                    // The visual end point uses the same 18-unit range as the bullet.
                    var end = Combat.AimPoint(aim, 18f);
                    Visuals.Emit(aim.origin, end, 1f, VisualKind.Tendril, .28f, false);
                }
                break;
            case Skill.Quarantine:
                // Barrier is read before and after, so telemetry records the barrier actually
                // gained rather than the 25% of full combined health requested.
                float before = healthComponent.barrier;
                healthComponent.AddBarrier(.25f * healthComponent.fullCombinedHealth);
                Telemetry.Event(Choice, Corrupted, "barrier", healthComponent.barrier - before);
                if (Corrupted) Combat.Area(characterBody, characterBody.corePosition, 8f, damage, proc, Skill.Quarantine, true);
                // Quarantine always lowers the meter by 25, in both variants.
                Meter(-25f);
                Visuals.Emit(characterBody.corePosition, characterBody.corePosition, Corrupted ? 8f : 1.5f, VisualKind.Shell, .65f, Corrupted);
                break;
            case Skill.Unleash:
                if (Corrupted) Combat.Area(characterBody, characterBody.corePosition, 12f, damage, proc, Skill.Unleash, true);
                // Controlled Unleash raises the meter by 35, while corrupted Unleash lowers it by
                // 35 and also deals area damage in a 12-unit radius.
                Meter(Corrupted ? -35f : 35f);
                Visuals.Emit(characterBody.corePosition, characterBody.corePosition, Corrupted ? 12f : 1.5f, VisualKind.Ring, .5f, Corrupted);
                break;
        }
    }

    /// <summary>
    /// Balance.Meter returns the new meter value within the controller's minimum and maximum, and
    /// only the difference is added. Telemetry logs the change read back from the controller, and
    /// nothing happens without a VoidSurvivorController.
    /// </summary>
    private void Meter(float delta)
    {
        var controller = GetComponent<VoidSurvivorController>();
        if (!controller) return;
        float current = controller.corruption;
        controller.AddCorruption(Balance.Meter(current, delta, controller.minimumCorruption, controller.maxCorruption) - current);
        Telemetry.Event(Choice, Corrupted, "corruption", controller.corruption - current);
    }

    public override void OnExit()
    {
        // Removes the walk penalty that corrupted Impale added in OnEnter.
        if (walkPenalty != null && characterMotor) characterMotor.RemoveWalkSpeedPenalty(walkPenalty);
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
}

/// <summary>
/// Each skill pairs a controlled class with a sealed corrupted subclass that only flips Corrupted
/// and inherits Choice.
/// </summary>
public class Impale : AlternateState { protected override Skill Choice => Skill.Impale; }
public sealed class CorruptedImpale : Impale { protected override bool Corrupted => true; }
public class Lash : AlternateState { protected override Skill Choice => Skill.Lash; }
public sealed class CorruptedLash : Lash { protected override bool Corrupted => true; }
public class Undertow : AlternateState { protected override Skill Choice => Skill.Undertow; }
public sealed class CorruptedUndertow : Undertow { protected override bool Corrupted => true; }
public class Condense : AlternateState { protected override Skill Choice => Skill.Condense; }
public sealed class CorruptedCondense : Condense { protected override bool Corrupted => true; }
public class Quarantine : AlternateState { protected override Skill Choice => Skill.Quarantine; }
public sealed class CorruptedQuarantine : Quarantine { protected override bool Corrupted => true; }
public class Unleash : AlternateState { protected override Skill Choice => Skill.Unleash; }
public sealed class CorruptedUnleash : Unleash { protected override bool Corrupted => true; }

public class Displace : AlternateState
{
    protected override Skill Choice => Skill.Displace;
    /// <summary>
    /// With CommitTime 0, the blink happens on the first FixedUpdate.
    /// </summary>
    protected override float CommitTime => 0f;
    protected override void Commit()
    {
        Visuals.CastSound(gameObject, Choice, Corrupted);
        if (!NetworkServer.active) return;
        Vector3 origin = transform.position;
        // The blink goes along the full aim direction, including its vertical part, for 16 units
        // corrupted or 12 controlled, with the endpoint chosen by Combat.BlinkEndpoint.
        Vector3 destination = Combat.BlinkEndpoint(characterBody, GetAimRay().direction, Corrupted ? 16 : 12);
        // The teleport is skipped when the endpoint lies within 0.01 units of the start, so path
        // damage only applies to a real move; the visual still plays.
        if ((destination - origin).sqrMagnitude > .0001f)
        {
            TeleportHelper.TeleportGameObject(gameObject, destination);
            if (Corrupted) Combat.Path(characterBody, origin, destination);
        }
        Visuals.Emit(origin, destination, 1f, VisualKind.Tear, .4f, Corrupted);
    }
}
public sealed class CorruptedDisplace : Displace { protected override bool Corrupted => true; }

/// <summary>
/// A leap state that does not use AlternateState: controlled Breach blasts at takeoff and hops
/// backward, while corrupted Breach lunges forward and blasts on impact.
/// </summary>
public class Breach : BaseSkillState
{
    /// <summary>
    /// Seconds since entry; it gates invincibility, grounded checks and the arc time limit held in
    /// maxFlight.
    /// </summary>
    private float flight;
    private float maxFlight;
    private bool impacted;
    protected virtual bool Corrupted => false;
    /// <summary>
    /// True only while this state's invincibility buff is applied, so the buff is removed exactly
    /// once.
    /// </summary>
    private bool protectedTravel;
    private Vector3 previous;

    public override void OnEnter()
    {
        base.OnEnter();
        previous = characterBody.corePosition;
        Vector3 input = GetAimRay().direction;
        // Launches use horizontal aim only, falling back to the facing direction when the player
        // looks nearly straight up or down.
        input.y = 0f;
        if (input.sqrMagnitude < .001f) input = characterDirection.forward;
        input.Normalize();
        float launchScale = Balance.LaunchScale(moveSpeedStat, characterBody.baseMoveSpeed);
        float gravity = Physics.gravity.y;
        // Gives the take-off speed for an 8-unit peak, v = sqrt(2·|g|·h). If |g| were 30, v ≈ 21.9
        // and maxFlight = 2·21.9/30 ≈ 1.46 s, the time to fall back to launch height.
        float upward = Mathf.Sqrt(2f * Mathf.Abs(gravity) * 8f);
        maxFlight = 2f * upward / Mathf.Abs(gravity);
        if (NetworkServer.active && characterMotor)
        {
            PhysForceInfo force = PhysForceInfo.Create();
            // Horizontal speed is divided by maxFlight so total drift over a full arc is 22 ×
            // launchScale forward for corrupted, or 10 × launchScale backward for controlled, since
            // the sign is negative.
            force.force = input * ((Corrupted ? 22f : -10f) / maxFlight) * launchScale + Vector3.up * upward;
            force.massIsOne = true;
            // Earlier motion is cleared so the arc is exact, and ground sticking is ignored so the
            // motor leaves the ground.
            force.resetVelocity = true;
            force.ignoreGroundStick = true;
            healthComponent.TakeDamageForce(force);
        }
        if (NetworkServer.active)
        {
            // Invincibility lasts until 0.35 s of flight or until impact, whichever comes first.
            characterBody.AddBuff(RoR2Content.Buffs.HiddenInvincibility);
            protectedTravel = true;
            // Only controlled Breach hits at take-off, with a 6-unit radius at 4× damageStat;
            // corrupted Breach hits where it lands instead.
            if (!Corrupted) Combat.Area(characterBody, previous, 6f, damageStat * 4f, 1f, Skill.Breach, false);
            Telemetry.Event(Skill.Breach, Corrupted, "activation", launchScale);
        }
        Visuals.Emit(previous, previous, Corrupted ? 1f : 6f, VisualKind.Ring, .4f, Corrupted);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        flight += Time.fixedDeltaTime;
        // Called on every tick after 0.35 s; the guard in EndProtection makes the repeats
        // harmless.
        if (flight >= .35f) EndProtection();
        if (Corrupted && !impacted && NetworkServer.active)
        {
            Vector3 current = characterBody.corePosition;
            // A linecast from last tick's position catches terrain crossed between ticks, which
            // the overlap sphere alone could miss.
            bool geometry = Physics.Linecast(previous, current, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            bool targetFound = false;
            // The buffers are borrowed from Combat and handed back before the impact branch runs.
            var hits = Combat.Rent();
            var seen = Combat.RentSet();
            // Triggers are included so hurtbox colliders within 1 unit are found; the scan stops
            // at the first hostile one.
            int count = Physics.OverlapSphereNonAlloc(current, 1f, hits, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide);
            for (int i = 0; i < count; i++)
            {
                var hurt = hits[i] ? hits[i].GetComponent<HurtBox>() : null;
                if (hurt && Combat.Hostile(characterBody, hurt.healthComponent)) { targetFound = true; break; }
            }
            Combat.Return(hits, seen);
            // Impact happens on hitting geometry, touching a hostile, landing after 0.15 s, or
            // running out of arc time. The 0.15 s wait stops the take-off tick, still grounded,
            // from counting.
            if (geometry || targetFound || (flight > .15f && characterMotor && characterMotor.isGrounded) || flight >= maxFlight)
            {
                impacted = true;
                EndProtection();
                PhysForceInfo recovery = PhysForceInfo.Create();
                // Keeps only the vertical velocity and zeroes the horizontal drift, so the body
                // drops from where it struck.
                recovery.force = Vector3.up * characterMotor.velocity.y;
                recovery.massIsOne = true;
                recovery.resetVelocity = true;
                healthComponent.TakeDamageForce(recovery);
                // The impact blast has an 8-unit radius and deals 8× body damage.
                Combat.Area(characterBody, current, 8f, characterBody.damage * 8f, 1f, Skill.Breach, true);
                Visuals.Emit(current, current, 8f, VisualKind.Ring, .4f, true);
            }
            previous = current;
        }
        // The authority ends the state on the same time and landing tests, whether or not the
        // server registered an impact.
        if (isAuthority && (flight >= maxFlight || (flight > .15f && characterMotor && characterMotor.isGrounded))) outer.SetNextStateToMain();
    }

    private void EndProtection()
    {
        // Makes the call idempotent, so OnExit and repeated FixedUpdate calls remove the buff at
        // most once.
        if (!protectedTravel || !NetworkServer.active || !characterBody) return;
        characterBody.RemoveBuff(RoR2Content.Buffs.HiddenInvincibility);
        protectedTravel = false;
    }

    public override void OnExit()
    {
        EndProtection();
        base.OnExit();
    }

    public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
}
public sealed class CorruptedBreach : Breach { protected override bool Corrupted => true; }

public static class Telemetry
{
    /// <summary>
    /// External listeners receive the skill id, the metric name and the value of every event.
    /// </summary>
    public static event Action<string, string, float> Sample;
    private static readonly string[] Slots = { "Primary", "Secondary", "Utility", "Special" };
    private static readonly Dictionary<string, double> totals = new();
    private static float last;

    public static void Event(Skill skill, bool corrupted, string metric, float value)
    {
        // For slot index 0, corrupted Impale gives "VoidFiendAlt.Primary.Impale.Corrupted".
        string id = "VoidFiendAlt." + Slots[Balance.Slot(skill)] + "." + skill + "." + (corrupted ? "Corrupted" : "Controlled");
        // Listeners are called one by one, so a throwing listener is logged by exception type and
        // the rest still run.
        if (Sample != null) foreach (Action<string, string, float> listener in Sample.GetInvocationList())
        {
            try { listener(id, metric, value); }
            catch (Exception exception) { Plugin.Warn("Telemetry listener failed: " + exception.GetType().Name); }
        }
        if (!Plugin.Diagnostics.Value) return;
        string key = id + "/" + metric;
        // Values add up per id and metric in doubles while diagnostics are on.
        totals.TryGetValue(key, out double current);
        totals[key] = current + value;
        // Flushes at most once per 30 unscaled seconds; each logged line is the sum since the
        // previous flush, and the totals are then cleared.
        if (Time.unscaledTime - last < 30f) return;
        last = Time.unscaledTime;
        foreach (var pair in totals) Plugin.Log("VFA_METRIC " + pair.Key + "=" + pair.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        totals.Clear();
    }
    /// <summary>
    /// One direct hit records its damage, a hit count, its proc coefficient, and a crit count only
    /// when the hit crits.
    /// </summary>
    internal static void Hit(Skill s, bool c, DamageInfo d) { Event(s, c, "raw-direct-damage", d.damage); Event(s, c, "hit", 1f); Event(s, c, "proc-weight", d.procCoefficient); if (d.crit) Event(s, c, "crit", 1f); }
}

internal static class Visuals
{
    internal const string ShaderAddress = "RoR2/Base/Shaders/HGCloudRemap.shader";
    internal static Material Material;
    private static GameObject effect;
    private static AsyncOperationHandle<Shader> shaderHandle;

    /// <summary>
    /// A coroutine whose caller must iterate it. On failure Material stays null, and every line
    /// Visuals creates is then disabled.
    /// </summary>
    internal static IEnumerator LoadMaterialAsync()
    {
        shaderHandle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>(ShaderAddress);
        yield return shaderHandle;
        if (shaderHandle.Status != AsyncOperationStatus.Succeeded || !shaderHandle.Result)
        {
            Plugin.Warn("VFA effect shader unavailable: " + ShaderAddress + ". Decorative lines disabled; skill content will continue loading. " + shaderHandle.OperationException);
            yield break;
        }
        Material = new Material(shaderHandle.Result) { name = "VFA Original Void Lines" };
        Material.SetTexture("_MainTex", Texture2D.whiteTexture);
        Material.SetColor("_TintColor", UnityEngine.Color.white);
        Material.SetFloat("_SrcBlend", 5); Material.SetFloat("_DstBlend", 10);
        Material.SetFloat("_DisableRemapOn", 1); Material.EnableKeyword("DISABLEREMAP");
        Material.SetFloat("_VertexColorOn", 1); Material.EnableKeyword("VERTEXCOLOR");
        Material.SetFloat("_CloudsOn", 0); Material.DisableKeyword("USE_CLOUDS");
        Material.SetFloat("_InvFade", 0); Material.SetFloat("_Boost", 1); Material.SetFloat("_AlphaBoost", 1);
        Material.SetFloat("_Cull", 0); Material.SetFloat("_ZTest", (float)UnityEngine.Rendering.CompareFunction.LessEqual);
        Plugin.Log("Effect shader ready: " + ShaderAddress);
    }

    /// <summary>
    /// Reads "&lt;skill&gt;.png" or "&lt;skill&gt;-Corrupted.png" from an icons folder beside the
    /// plugin assembly; a file that fails to decode throws InvalidDataException.
    /// </summary>
    internal static Sprite Icon(Skill s, bool c)
    {
        Texture2D image = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        string path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "icons", s + (c ? "-Corrupted" : "") + ".png");
        if (!ImageConversion.LoadImage(image, System.IO.File.ReadAllBytes(path))) throw new System.IO.InvalidDataException(path);
        return Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), new Vector2(.5f, .5f));
    }

    /// <summary>
    /// The inactive parent keeps the effect template from running, and DontDestroyOnLoad keeps it
    /// across scene loads; instances are pooled.
    /// </summary>
    internal static void Build(ContentPack pack)
    {
        var templates = new GameObject("VFA Effect Templates");
        templates.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(templates);
        effect = new GameObject("VoidFiendAltEvent");
        effect.transform.SetParent(templates.transform);
        effect.AddComponent<EffectComponent>().applyScale = false;
        effect.AddComponent<VFXAttributes>();
        effect.AddComponent<VoidEffect>();
        pack.effectDefs.Add(new[] { new EffectDef(effect) { shouldPool = true } });
    }

    internal static LineRenderer Line(GameObject go, int count, float width, bool world = true)
    {
        var line = go.AddComponent<LineRenderer>();
        line.sharedMaterial = Material;
        // Lines stay disabled when the shader failed to load and Material is null.
        line.enabled = Material;
        line.positionCount = count;
        line.startWidth = width;
        line.endWidth = width * .4f;
        line.useWorldSpace = world;
        line.numCapVertices = 3;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        return line;
    }

    internal static Color Color(bool c, float alpha = 1f) => new(c ? 1f : .32f, c ? .12f : .72f, c ? .48f : 1f, alpha);
    /// <summary>
    /// Server-only and sent to clients. The low four bits carry the kind and bit 16 the corrupted
    /// flag, which VoidEffect decodes with masks 15 and 16, so kinds must stay below 16.
    /// </summary>
    internal static void Emit(Vector3 a, Vector3 b, float radius, VisualKind kind, float lifetime, bool c)
    {
        if (!NetworkServer.active || !effect) return;
        EffectManager.SpawnEffect(effect, new EffectData
        {
            origin = a,
            start = b,
            scale = radius,
            genericUInt = (uint)kind + (c ? 16u : 0u),
            genericFloat = lifetime
        }, true);
    }

    internal static void CastSound(GameObject body, Skill s, bool c)
    {
        // Reuses sound strings from the game's own states: the blink-up start sound for Displace,
        // the hand-beam attack sound otherwise.
        var state = EntityStateCatalog.InstantiateState(s == Skill.Displace ? typeof(EntityStates.VoidSurvivor.VoidBlinkBase.VoidBlinkUp) : typeof(FireHandBeam));
        string sound = (state as FireHandBeam)?.attackSoundString;
        if (string.IsNullOrEmpty(sound)) sound = (state as EntityStates.VoidSurvivor.VoidBlinkBase)?.beginSoundString;
        if (!string.IsNullOrEmpty(sound)) Util.PlaySound(sound, body);
    }

    internal static void ProjectileShape(GameObject p, int mode) => p.AddComponent<VoidProjectileVisual>().mode = mode;
    internal static LineRenderer Layer(Transform parent, string name, float width, bool world)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // 49 points match the high-density count VoidEffect uses.
        return Line(go, 49, width, world);
    }
    internal static void Tint(LineRenderer line, bool corrupted, float alpha, bool core = false)
    {
        var c = core ? UnityEngine.Color.Lerp(Color(corrupted), UnityEngine.Color.white, .72f) : Color(corrupted);
        // The ReducedFlash option cuts every line's alpha to 65%.
        c.a = alpha * (Plugin.ReducedFlash.Value ? .65f : 1f);
        line.startColor = line.endColor = c;
    }
}

/// <summary>
/// Animates four line layers per spawned effect from its EffectData, reading the kind and corrupted
/// flag packed by Visuals.Emit.
/// </summary>
public sealed class VoidEffect : MonoBehaviour
{
    private LineRenderer[] layers;
    private EffectComponent component;
    private float age;
    private bool initialized;

    private void Awake()
    {
        component = GetComponent<EffectComponent>();
        layers = new LineRenderer[4];
        for (int i = 0; i < 4; i++)
            layers[i] = Visuals.Layer(transform, "Void ribbon " + i, i == 0 ? .32f : i == 1 ? .085f : .14f, true);
    }

    /// <summary>
    /// Pooled instances are re-enabled for each spawn, so age and setup must reset here.
    /// </summary>
    private void OnEnable() { age = 0f; initialized = false; }

    private void Update()
    {
        if (!component || component.effectData == null) return;
        var data = component.effectData;
        age += Time.deltaTime;
        // Lifetimes below 0.18 s are raised so every effect stays visible briefly.
        float life = Mathf.Max(.18f, data.genericFloat);
        float progress = Mathf.Clamp01(age / life);
        bool c = (data.genericUInt & 16u) != 0;
        var kind = (VisualKind)(data.genericUInt & 15u);
        if (!initialized)
        {
            initialized = true;
            // The LowDensity option keeps only the first two layers and cuts each line to 25
            // points.
            for (int i = 0; i < 4; i++) { layers[i].enabled = Visuals.Material && (!Plugin.LowDensity.Value || i < 2); layers[i].positionCount = Plugin.LowDensity.Value ? 25 : 49; }
        }
        Vector3 direction = (data.start - data.origin).normalized;
        // Effects whose origin equals start have no direction, so world forward is used and the
        // side and normal vectors stay defined.
        if (direction.sqrMagnitude < .1f) direction = Vector3.forward;
        Vector3 side = Vector3.Cross(Vector3.up, direction).normalized;
        if (side.sqrMagnitude < .1f) side = Vector3.right;
        Vector3 normal = Vector3.Cross(direction, side);
        // Alpha fades quadratically and size eases out cubically; at progress 0.5, reveal is 0.25
        // and ease is 0.875.
        float reveal = (1f - progress) * (1f - progress);
        float ease = 1f - Mathf.Pow(1f - progress, 3f);
        for (int layerIndex = 0; layerIndex < 4; layerIndex++)
        {
            var line = layers[layerIndex];
            if (!line.enabled) continue;
            // The halo layer is drawn fainter at 38%, and the core layer is blended 72% toward
            // white.
            Visuals.Tint(line, c, reveal * (layerIndex == 0 ? .38f : .95f), layerIndex == 1);
            int count = line.positionCount;
            for (int index = 0; index < count; index++)
            {
                // p runs from 0 to 1 along the line, and a maps it to a full circle for the closed
                // shapes.
                float p = index / (float)(count - 1);
                float a = p * Mathf.PI * 2f;
                Vector3 pos;
                if (kind == VisualKind.Tendril || kind == VisualKind.Tear)
                {
                    // The sin(πp) envelope pins both ends to origin and start, while the inner
                    // sine travels along the line as progress grows.
                    float wave = Mathf.Sin(p * Mathf.PI) * Mathf.Sin(p * (c ? 29 : 16) - progress * 12f + layerIndex * 1.5f);
                    pos = Vector3.Lerp(data.origin, data.start, p) + side * wave * (kind == VisualKind.Tear ? .45f : .32f) * (layerIndex < 2 ? 1f : 1.5f)
                        + normal * Mathf.Sin(p * Mathf.PI) * (layerIndex - 1) * .13f;
                }
                else if (kind == VisualKind.Sweep)
                {
                    // Sweep draws an arc from -50° to +50° around the aim direction, at radius
                    // scale.
                    a = Mathf.Lerp(-50f, 50f, p) * Mathf.Deg2Rad;
                    float radius = data.scale * (layerIndex < 2 ? 1f : 1f - (layerIndex - 1) * .12f);
                    pos = data.origin + (direction * Mathf.Cos(a) + side * Mathf.Sin(a)) * radius + Vector3.up * (layerIndex < 2 ? 0f : Mathf.Sin(p * Mathf.PI) * .3f);
                }
                else if (kind == VisualKind.Shell)
                {
                    float radius = data.scale * Mathf.Lerp(.8f, 1f, ease);
                    Vector3 basisA = layerIndex == 2 ? Vector3.forward : Vector3.right;
                    Vector3 basisB = layerIndex < 2 ? Vector3.up : layerIndex == 2 ? Vector3.up : Vector3.forward;
                    pos = data.origin + (basisA * Mathf.Cos(a + progress * .5f) + basisB * Mathf.Sin(a + progress * .5f)) * radius;
                }
                else if (kind == VisualKind.Ring)
                {
                    // |cos 2a|^6 adds four lobes, so the ring's radius swings between 45% and 100%
                    // of its eased size.
                    float radius = data.scale * (.3f + ease) * (.45f + .55f * Mathf.Pow(Mathf.Abs(Mathf.Cos(a * 2f)), 6f));
                    pos = data.origin + (side * Mathf.Cos(a) + normal * Mathf.Sin(a)) * radius;
                }
                else
                {
                    float radius = data.scale * Mathf.Lerp(.25f, 1f, ease) * (layerIndex < 2 ? 1f : 1f - (layerIndex - 1) * .14f);
                    pos = data.origin + (Vector3.right * Mathf.Cos(a) + Vector3.forward * Mathf.Sin(a)) * radius + Vector3.up * (.08f + (layerIndex < 2 ? 0f : Mathf.Sin(a * 6f - progress * 5f) * .12f));
                }
                line.SetPosition(index, pos);
            }
        }
        // Ends once the lifetime elapses, returning the object to the pool when it came from one
        // and destroying it otherwise.
        if (progress >= 1f)
        {
            var helper = GetComponent<EffectManagerHelper>();
            if (helper) helper.ReturnToPool(); else Destroy(gameObject);
        }
    }
}

// Stand-in for the game (RoR2 and EntityStates namespaces): bodies with team, stats, health,
// barrier, buffs and a motor; skill slots, families and the skill system; entity state machines
// and the corrupt form; projectiles, bullet attacks, effects, teleport, map zones, network users,
// content loading and the content that Addressables serves. Game.Boot lays out what the game
// itself sets up before plug-ins run; the host then spawns bodies through Game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityStates;
using RoR2.ContentManagement;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => 1 << intVal;
        public static readonly LayerIndex world = new LayerIndex { intVal = 11 }, entityPrecise = new LayerIndex { intVal = 13 }, body = new LayerIndex { intVal = 8 };
    }
    public enum TeamIndex { None = -1, Neutral, Player, Monster }
    public sealed class TeamComponent : MonoBehaviour { public TeamIndex teamIndex; }
    public sealed class TeamFilter : MonoBehaviour { public TeamIndex teamIndex; }
    public sealed class BuffDef : ScriptableObject { }
    public static class RoR2Content { public static class Buffs { public static readonly BuffDef HiddenInvincibility = new BuffDef { name = "HiddenInvincibility" }; } }
    public sealed class HurtBox : MonoBehaviour { public HealthComponent healthComponent; }
    public enum DamageColorIndex { Default }
    public struct DamageTypeCombo { internal int[] modded; }
    public struct ProcChainMask { public uint mask; }

    public sealed class DamageInfo
    {
        public GameObject attacker, inflictor;
        public float damage, procCoefficient;
        public bool crit;
        public Vector3 position;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
    }

    public sealed class CharacterMaster : MonoBehaviour { public CharacterBody body; public CharacterBody GetBody() => body; }

    public sealed class CharacterBody : MonoBehaviour
    {
        public float baseDamage = 12, baseAttackSpeed = 1, baseMoveSpeed = 7, baseMaxHealth = 110, baseMaxShield, baseCrit;
        public bool isBoss, isChampion;
        readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        /// <summary>
        /// These stats return the base values as they are, unlike the game, where damage, attack
        /// speed, move speed, health, shield and crit are recalculated from level, items and buffs.
        /// </summary>
        public float damage => baseDamage;
        public float attackSpeed => baseAttackSpeed;
        public float moveSpeed => baseMoveSpeed;
        public float maxHealth => baseMaxHealth;
        public float maxShield => baseMaxShield;
        public float crit => baseCrit;
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        /// <summary>The middle of the body: transform.position is at the feet.</summary>
        public Vector3 corePosition => transform.position + Vector3.up;
        public bool RollCrit() => Util.CheckRoll(crit);
        public void AddBuff(BuffDef buff) { buffs.TryGetValue(buff, out int n); buffs[buff] = n + 1; }
        public void RemoveBuff(BuffDef buff) { if (buffs.TryGetValue(buff, out int n)) { if (n > 1) buffs[buff] = n - 1; else buffs.Remove(buff); } }
        public bool HasBuff(BuffDef buff) => buffs.ContainsKey(buff);
        public IEnumerable<BuffDef> activeBuffs => buffs.Keys;

        /// <summary>The skill system: a held button activates its slot; a must-press skill needs a new press.</summary>
        void FixedUpdate()
        {
            var input = inputBank; var skills = skillLocator;
            if (!input || !skills) return;
            var slots = new[] { skills.primary, skills.secondary, skills.utility, skills.special };
            var buttons = new[] { input.skill1, input.skill2, input.skill3, input.skill4 };
            for (int i = 0; i < 4; i++)
            {
                if (slots[i] && (buttons[i].down || buttons[i].pressed) && (!slots[i].skillDef.mustKeyPress || buttons[i].pressed)) slots[i].ExecuteIfReady();
                buttons[i].pressed = false;
            }
        }
    }

    public sealed class HealthComponent : MonoBehaviour
    {
        public float health = -1, shield, barrier;
        public CharacterBody body => GetComponent<CharacterBody>();
        public float fullHealth => body.maxHealth;
        public float fullShield => body.maxShield;
        public float fullCombinedHealth => fullHealth + fullShield;
        public bool alive => health > 0;
        void Awake() { if (health < 0) { health = fullHealth; shield = fullShield; } }
        /// <summary>Crit doubles; barrier takes damage first, then shield, then health.</summary>
        public void TakeDamage(DamageInfo info)
        {
            // Armor and the HiddenInvincibility buff are ignored here, unlike the game, which
            // reduces damage by armor and rejects hits on a body carrying HiddenInvincibility.
            if (!alive) return;
            float left = info.damage * (info.crit ? 2 : 1);
            float fromBarrier = Math.Min(barrier, left); barrier -= fromBarrier; left -= fromBarrier;
            float fromShield = Math.Min(shield, left); shield -= fromShield; left -= fromShield;
            health = Math.Max(0, health - left);
        }
        /// <summary>
        /// Barrier here stays until damage takes it, unlike the game, which drains barrier every
        /// tick.
        /// </summary>
        public void AddBarrier(float amount) { if (alive) barrier = Math.Min(fullCombinedHealth, barrier + amount); }
        float mass => Math.Max(1, body.rigidbody ? body.rigidbody.mass : 1);
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            var motor = body.characterMotor;
            if (motor) motor.velocity += force / mass;
        }
        public void TakeDamageForce(PhysForceInfo info)
        {
            var motor = body.characterMotor; if (!motor) return;
            var change = info.massIsOne ? info.force : info.force / mass;
            motor.velocity = info.resetVelocity ? change : motor.velocity + change;
            if (info.ignoreGroundStick) motor.isGrounded = false;
        }
    }

    public struct PhysForceInfo
    {
        public Vector3 force; public bool massIsOne, resetVelocity, ignoreGroundStick;
        public static PhysForceInfo Create() => default;
    }

    /// <summary>Moves the body by its velocity under gravity; the ground is the plane y = 0.</summary>
    public sealed class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public bool isGrounded = true;
        public sealed class WalkSpeedPenaltyModifier { public float penalty; }
        readonly List<WalkSpeedPenaltyModifier> penalties = new List<WalkSpeedPenaltyModifier>();
        public WalkSpeedPenaltyModifier AddWalkSpeedPenalty(float penalty) { var m = new WalkSpeedPenaltyModifier { penalty = penalty }; penalties.Add(m); return m; }
        public void RemoveWalkSpeedPenalty(WalkSpeedPenaltyModifier m) => penalties.Remove(m);
        public float walkSpeed => GetComponent<CharacterBody>().moveSpeed * penalties.Aggregate(1f, (k, m) => k * (1 - m.penalty));
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (!isGrounded) velocity += Physics.gravity * dt;
            var p = transform.position + velocity * dt;
            if (p.y <= 0 && velocity.y <= 0) { p.y = 0; velocity.y = 0; isGrounded = true; }
            else if (p.y > 0) isGrounded = false;
            // Ground friction slows sliding bodies, 2 per second of their horizontal speed.
            if (isGrounded) { velocity.x *= 1 - 2 * dt; velocity.z *= 1 - 2 * dt; }
            transform.position = p;
        }
    }

    public sealed class CharacterDirection : MonoBehaviour { public Vector3 forward = Vector3.forward; }
    public sealed class InputBankTest : MonoBehaviour
    {
        /// <summary>A button; going down counts as a new press until the skill system has seen it.</summary>
        public sealed class ButtonState { bool held; internal bool pressed; public bool down { get => held; set { pressed |= value && !held; held = value; } } }
        public Vector3 aimDirection = Vector3.forward;
        public readonly ButtonState skill1 = new ButtonState(), skill2 = new ButtonState(), skill3 = new ButtonState(), skill4 = new ButtonState();
        public Ray GetAimRay() => new Ray(GetComponent<CharacterBody>().corePosition, aimDirection);
    }

    public sealed class SkillLocator : MonoBehaviour { public GenericSkill primary, secondary, utility, special; }

    public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

    /// <summary>One skill slot: a family, the loadout's base skill, overrides, stock and recharge.</summary>
    public sealed class GenericSkill : MonoBehaviour
    {
        public SkillFamily skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public int stock, maxStock = 1;
        public float rechargeStopwatch;
        readonly List<(object source, SkillDef def, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();
        void Awake() { if (!baseSkill) baseSkill = skillFamily.variants[0].skillDef; Refresh(); stock = maxStock; }
        public void SetBaseSkill(SkillDef def) { baseSkill = def; Refresh(); }
        public void SetSkillOverride(object source, SkillDef def, SkillOverridePriority priority) { if (def) { overrides.Add((source, def, priority)); Refresh(); } }
        public void UnsetSkillOverride(object source, SkillDef def, SkillOverridePriority priority) { if (overrides.RemoveAll(o => o.source == source && o.def == def) > 0) Refresh(); }
        /// <summary>
        /// The highest override wins, else the base skill. A new def starts its recharge anew and
        /// refills when it says so.
        /// </summary>
        void Refresh()
        {
            var def = overrides.Count > 0 ? overrides.OrderBy(o => o.priority).Last().def : baseSkill;
            if (def == skillDef) return;
            skillDef = def; maxStock = def.baseMaxStock; rechargeStopwatch = 0;
            stock = def.fullRestockOnAssign ? maxStock : Math.Min(stock, maxStock);
        }
        public float GetFinalRechargeInterval() => skillDef.baseRechargeInterval;
        public bool ExecuteIfReady()
        {
            if (stock < skillDef.requiredStock) return false;
            var machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            var state = EntityStateCatalog.InstantiateState(skillDef.activationState.stateType);
            if (state is BaseSkillState s) s.activatorSkillSlot = this;
            machine.SetInterruptState(state, skillDef.interruptPriority);
            stock -= skillDef.stockToConsume;
            return true;
        }
        void FixedUpdate()
        {
            if (stock >= maxStock) { rechargeStopwatch = 0; return; }
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= GetFinalRechargeInterval()) { rechargeStopwatch -= GetFinalRechargeInterval(); stock = Math.Min(maxStock, stock + skillDef.rechargeStock); }
        }
    }

    public sealed class ViewablesCatalog { public sealed class Node { public readonly string name; public Node(string name, bool isFolder, Node parent = null) { this.name = name; } } }

    /// <summary>Runs the entity state of one named machine; a new state starts at its next tick.</summary>
    public sealed class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType mainStateType = new SerializableEntityStateType(typeof(Idle));
        public EntityState state { get; private set; }
        EntityState nextState;
        public static EntityStateMachine FindByCustomName(GameObject go, string name) => go.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == name);
        void Start() { if (state == null) SetState(EntityStateCatalog.InstantiateState(mainStateType.stateType)); }
        public void SetNextState(EntityState s) => nextState = s;
        public void SetNextStateToMain() => nextState = EntityStateCatalog.InstantiateState(mainStateType.stateType);
        /// <summary>
        /// A pending next state makes every interrupt fail here, unlike the game, which compares
        /// the priority with the minimum interrupt priority of the pending state.
        /// </summary>
        public bool CanInterruptState(InterruptPriority priority) => nextState == null && (state == null || priority >= state.GetMinimumInterruptPriority());
        public void SetInterruptState(EntityState s, InterruptPriority priority) { if (CanInterruptState(priority)) SetNextState(s); }
        void SetState(EntityState s) { state?.OnExit(); state = s; s.outer = this; s.OnEnter(); }
        void FixedUpdate() { if (nextState != null) { var s = nextState; nextState = null; SetState(s); } state?.FixedUpdate(); }
        void OnDestroy() { state?.OnExit(); state = null; }
    }

    public static class EntityStateCatalog { public static EntityState InstantiateState(Type type) => (EntityState)Activator.CreateInstance(type); }

    /// <summary>The corruption meter, 0 to 100, never below its floor.</summary>
    public sealed class VoidSurvivorController : MonoBehaviour
    {
        /// <summary>
        /// The meter only clamps what is added. Nothing here fills or drains it over time or enters
        /// the corrupt form when it is full, unlike the game's controller.
        /// </summary>
        public float corruption, minimumCorruption, maxCorruption = 100;
        public void AddCorruption(float amount) => corruption = Math.Max(minimumCorruption, Math.Min(maxCorruption, corruption + amount));
    }

    public sealed class GlobalEventManager : MonoBehaviour
    {
        public static GlobalEventManager instance;
        void Awake() => instance = this;
        // Item procs: nobody here carries items, so nothing follows a hit.
        public void OnHitEnemy(DamageInfo info, GameObject victim) { }
        public void OnHitAll(DamageInfo info, GameObject hitObject) { }
    }

    public sealed class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }
        public GameObject owner, weapon;
        public Vector3 origin, aimVector;
        public uint bulletCount = 1;
        public float damage, procCoefficient = 1, maxDistance = 200, radius;
        public bool isCrit, smartCollision;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        public LayerMask stopperMask;
        /// <summary>Each bullet hits the first hostile hurt box along its path; other colliders in the stopper mask stop it.</summary>
        public void Fire()
        {
            // falloffModel and smartCollision are ignored, so bullet damage never falls with
            // distance here, unlike the game, where DefaultBullet falloff lowers damage at long
            // range.
            var team = owner ? owner.GetComponent<TeamComponent>()?.teamIndex : null;
            for (uint b = 0; b < bulletCount; b++)
                foreach (var hit in Physics.SphereCastAll(origin, radius, aimVector, maxDistance, stopperMask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Collide))
                {
                    var victim = hit.collider.GetComponent<HurtBox>()?.healthComponent;
                    if (victim && (victim.gameObject == owner || victim.body.teamComponent.teamIndex == team)) continue;
                    if (victim && victim.alive)
                    {
                        var info = new DamageInfo { attacker = owner, inflictor = weapon, damage = damage, crit = isCrit, position = hit.point, procCoefficient = procCoefficient, damageType = damageType };
                        victim.TakeDamage(info); GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject); GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
                        break;
                    }
                    if ((stopperMask & (1 << hit.collider.gameObject.layer)) != 0) break;
                }
        }
    }

    public sealed class EffectData { public Vector3 origin, start; public float scale = 1, genericFloat; public uint genericUInt; }
    public sealed class EffectComponent : MonoBehaviour { public bool applyScale; public EffectData effectData; }
    public sealed class VFXAttributes : MonoBehaviour { }
    /// <summary>
    /// The effect object is destroyed here rather than returned to a pool for reuse, as the game
    /// does.
    /// </summary>
    public sealed class EffectManagerHelper : MonoBehaviour { public void ReturnToPool() => Destroy(gameObject); }
    public sealed class EffectDef { public readonly GameObject prefab; public bool shouldPool; public EffectDef(GameObject prefab) { this.prefab = prefab; } }
    public static class EffectManager
    {
        /// <summary>Spawns a copy of the effect's template at the data's origin, holding the data.</summary>
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit)
        {
            // The transmit argument is ignored here; the game sends the effect to clients when it
            // is true.
            var copy = UnityEngine.Object.Instantiate(prefab, data.origin, Quaternion.identity);
            var component = copy.GetComponent<EffectComponent>(); if (component) component.effectData = data;
        }
    }

    public static class Util
    {
        static readonly System.Random random = new System.Random();
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward, Vector3.up) : Quaternion.identity;
        public static uint PlaySound(string sound, GameObject source) => 0; // no audio engine here
        public static bool CheckRoll(float percent) => percent > 0 && random.NextDouble() * 100 < percent;
    }

    public static class TeleportHelper
    {
        public static void TeleportGameObject(GameObject go, Vector3 position)
        {
            go.transform.position = position;
            var motor = go.GetComponent<CharacterMotor>(); if (motor) motor.isGrounded = position.y <= 0;
        }
    }

    /// <summary>A box of the map that bodies may not enter (TriggerEnter) or leave (TriggerExit).</summary>
    public sealed class MapZone : MonoBehaviour
    {
        public enum TriggerType { TriggerExit, TriggerEnter }
        public TriggerType triggerType;
        /// <summary>
        /// This only tells whether a point is inside the box. Unlike the game's MapZone, it moves
        /// no body that crosses the zone.
        /// </summary>
        public bool IsPointInsideMapZone(Vector3 p) { var box = GetComponent<BoxCollider>(); return box && (box.ClosestPoint(p) - p).sqrMagnitude < 1e-8f; }
    }

    public static class RoR2Application
    {
        public static event Action onLoad;
        /// <summary>
        /// This returns one fixed value, unlike the game, which reports its own build.
        /// </summary>
        public static string GetBuildId() => "stand-in 1.0";
        internal static void Loaded() => onLoad?.Invoke();
    }

    public struct NetworkUserId { public ulong value; public string strValue; public byte subId; }
    public sealed class NetworkUser : NetworkBehaviour
    {
        static readonly List<NetworkUser> instances = new List<NetworkUser>();
        public static readonly ReadOnlyCollection<NetworkUser> readOnlyInstancesList = instances.AsReadOnly();
        public NetworkUserId id;
        public CharacterMaster master;
        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
    }
    public sealed class LocalUser { public NetworkUser currentNetworkUser; }
    public static class LocalUserManager
    {
        internal static readonly List<LocalUser> users = new List<LocalUser>();
        public static readonly ReadOnlyCollection<LocalUser> readOnlyLocalUsersList = users.AsReadOnly();
    }

    /// <summary>
    /// What the game sets up and does around the plug-in: its content (the Void Fiend body prefab,
    /// the effect shader), content loading, the host's network start and the bodies of a run.
    /// </summary>
    public static class Game
    {
        public const string BodyAddress = "RoR2/DLC1/VoidSurvivor/VoidSurvivorBody.prefab", ShaderAddress = "RoR2/Base/Shaders/HGCloudRemap.shader";
        public static readonly string[] SlotNames = { "primary", "secondary", "utility", "special" };
        /// <summary>The game's own corrupt-form override for each slot.</summary>
        public static SkillDef[] CorruptOverrides { get; private set; }
        public static NetworkClient Client { get; private set; }

        /// <summary>A fresh game: the world emptied, managers and served content made anew.</summary>
        public static void Boot()
        {
            PlayerLoop.Quit();
            Addressables.Catalog.Clear(); LocalUserManager.users.Clear(); ContentManager.Clear();
            NetworkServer.active = true;
            var managers = new GameObject("Managers");
            managers.AddComponent<GlobalEventManager>(); managers.AddComponent<ProjectileManager>();
            var prefabs = new GameObject("Game Prefabs"); prefabs.SetActive(false);
            var body = new GameObject("VoidSurvivorBody") { layer = LayerIndex.body.intVal };
            body.transform.SetParent(prefabs.transform);
            foreach (var t in new[] { typeof(CharacterBody), typeof(HealthComponent), typeof(TeamComponent), typeof(InputBankTest), typeof(CharacterDirection), typeof(SkillLocator) }) body.AddComponent(t);
            body.GetComponent<TeamComponent>().teamIndex = TeamIndex.Player;
            var locator = body.GetComponent<SkillLocator>();
            CorruptOverrides = new SkillDef[4];
            var slots = new GenericSkill[4];
            for (int i = 0; i < 4; i++)
            {
                string machine = i == 2 ? "Body" : "Weapon", name = "VoidSurvivor." + char.ToUpper(SlotNames[i][0]) + SlotNames[i].Substring(1);
                slots[i] = body.AddComponent<GenericSkill>();
                slots[i].skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
                slots[i].skillFamily.variants = new[] { new SkillFamily.Variant { skillDef = Original(name, machine, i) } };
                CorruptOverrides[i] = Original(name + ".Corrupted", machine, i);
            }
            (locator.primary, locator.secondary, locator.utility, locator.special) = (slots[0], slots[1], slots[2], slots[3]);
            foreach (var name in new[] { "Body", "Weapon", "CorruptMode" }) body.AddComponent<EntityStateMachine>().customName = name;
            body.AddComponent<VoidSurvivorController>(); body.AddComponent<CharacterMotor>(); body.AddComponent<Rigidbody>().mass = 100;
            var capsule = body.AddComponent<CapsuleCollider>(); capsule.center = Vector3.up;
            Addressables.Catalog[BodyAddress] = body;
            Addressables.Catalog[ShaderAddress] = new Shader { name = "HGCloudRemap" };
        }

        static SkillDef Original(string name, string machine, int slot)
        {
            var def = ScriptableObject.CreateInstance<SkillDef>();
            def.name = def.skillName = name; def.activationStateMachineName = machine;
            def.activationState = new SerializableEntityStateType(typeof(Idle));
            def.baseRechargeInterval = slot == 0 ? 0 : 5; def.requiredStock = def.stockToConsume = slot == 0 ? 0 : 1; def.mustKeyPress = slot != 0;
            return def;
        }

        /// <summary>The host starts: its client connects, and every start-client listener hears of it.</summary>
        public static void StartHost() { Client = new NetworkClient(); Networking.NetworkManagerSystem.StartClient(Client); }

        /// <summary>The player's network user, with a fixed id, its master and its body from the served prefab.</summary>
        public static CharacterBody SpawnPlayer(Vector3 position)
        {
            var go = UnityEngine.Object.Instantiate((GameObject)Addressables.Catalog[BodyAddress], position, Quaternion.identity);
            var body = go.GetComponent<CharacterBody>();
            var master = new GameObject("PlayerMaster").AddComponent<CharacterMaster>(); master.body = body;
            var userObject = new GameObject("NetworkUser"); userObject.SetActive(false);
            var user = userObject.AddComponent<NetworkUser>();
            user.id = new NetworkUserId { value = 76561190000000001, strValue = "", subId = 0 };
            user.master = master;
            user.connectionToClient = new NetworkConnection { peer = Client };
            NetworkServer.Spawn(userObject); userObject.SetActive(true);
            LocalUserManager.users.Add(new LocalUser { currentNetworkUser = user });
            return body;
        }

        /// <summary>A hostile body standing at position, its hurt box on the entityPrecise layer.</summary>
        public static CharacterBody SpawnMonster(Vector3 position, float health, float mass, bool boss)
        {
            var go = new GameObject("Monster") { layer = LayerIndex.entityPrecise.intVal };
            go.transform.position = position;
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            var body = go.AddComponent<CharacterBody>(); body.baseMaxHealth = health; body.isBoss = boss;
            go.AddComponent<HealthComponent>(); go.AddComponent<CharacterMotor>(); go.AddComponent<Rigidbody>().mass = mass;
            go.AddComponent<CapsuleCollider>().center = Vector3.up;
            go.AddComponent<HurtBox>().healthComponent = go.GetComponent<HealthComponent>();
            return body;
        }

        /// <summary>A box of world geometry.</summary>
        public static GameObject Wall(Vector3 center, Vector3 size)
        {
            var go = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            go.transform.position = center; go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        public static MapZone Zone(Vector3 center, Vector3 size, MapZone.TriggerType type)
        {
            var go = new GameObject("MapZone");
            go.transform.position = center;
            var box = go.AddComponent<BoxCollider>(); box.size = size; box.isTrigger = true;
            var zone = go.AddComponent<MapZone>(); zone.triggerType = type;
            return zone;
        }

        /// <summary>Enters (or leaves, to its main state) the corrupt form on the body's CorruptMode machine.</summary>
        public static void Corrupt(CharacterBody body, bool on)
        {
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "CorruptMode");
            if (on) machine.SetNextState(new EntityStates.VoidSurvivor.CorruptMode.CorruptMode()); else machine.SetNextStateToMain();
        }
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName, skillNameToken, skillDescriptionToken, activationStateMachineName;
        public SerializableEntityStateType activationState;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval;
        public bool fullRestockOnAssign = true, dontAllowPastMaxStocks, resetCooldownTimerOnUse, beginSkillCooldownOnSkillEnd, isCombatSkill = true,
            cancelSprintingOnActivation = true, canceledFromSprinting, mustKeyPress, autoHandleLuminousShot;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public Sprite icon;
    }
    public sealed class SkillFamily : ScriptableObject
    {
        public struct Variant { public SkillDef skillDef; public ViewablesCatalog.Node viewableNode; }
        public Variant[] variants = new Variant[0];
    }
}

namespace RoR2.ContentManagement
{
    public sealed class NamedAssetCollection<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] added) => items.AddRange(added);
        internal void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }
    }
    public sealed class ContentPack
    {
        public string identifier { get; internal set; }
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.skillDefs.CopyFrom(from.skillDefs); to.entityStateTypes.CopyFrom(from.entityStateTypes);
            to.projectilePrefabs.CopyFrom(from.projectilePrefabs); to.effectDefs.CopyFrom(from.effectDefs);
        }
    }
    public abstract class ProgressArgs { public float progress { get; private set; } public void ReportProgress(float value) => progress = value; }
    public sealed class LoadStaticContentAsyncArgs : ProgressArgs { }
    public sealed class GetContentPackAsyncArgs : ProgressArgs { public ContentPack output = new ContentPack(); }
    public sealed class FinalizeAsyncArgs : ProgressArgs { }
    public interface IContentPackProvider
    {
        string identifier { get; }
        System.Collections.IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        System.Collections.IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        System.Collections.IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }
    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;
        static readonly List<ContentPack> packs = new List<ContentPack>();
        internal static void Clear() => packs.Clear();
        /// <summary>Runs every registered provider's three stages, then raises RoR2Application.onLoad.</summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            foreach (var p in providers) PlayerLoop.RunToEnd(p.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var p in providers) { var args = new GetContentPackAsyncArgs(); PlayerLoop.RunToEnd(p.GenerateContentPackAsync(args)); packs.Add(args.output); }
            foreach (var p in providers) PlayerLoop.RunToEnd(p.FinalizeAsync(new FinalizeAsyncArgs()));
            RoR2Application.Loaded();
        }
    }
}

namespace RoR2.Projectile
{
    public sealed class ProjectileController : MonoBehaviour
    {
        public bool allowPrediction = true, doNotPerformImpactOnCollision;
        public float procCoefficient = 1;
        public GameObject owner;
        public ProcChainMask procChainMask;
        public GameObject Networkowner { get => owner; set => owner = value; }
        public void SetOwner(GameObject newOwner) => owner = newOwner;
    }
    public sealed class ProjectileDamage : MonoBehaviour { public float damage, force; public bool crit; }
    public sealed class ProjectileNetworkTransform : MonoBehaviour { public bool allowClientsideCollision; public float positionTransmitInterval; }
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner; public Vector3 position; public Quaternion rotation;
        public float damage, force; public bool crit; public ProcChainMask procChainMask;
    }
    public sealed class ProjectileManager : MonoBehaviour
    {
        public static ProjectileManager instance;
        void Awake() => instance = this;
        /// <summary>Spawns a copy of the prefab with its owner, damage, crit, team and proc mask.</summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            var go = UnityEngine.Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = go.GetComponent<ProjectileController>(); controller.owner = info.owner; controller.procChainMask = info.procChainMask;
            var team = go.GetComponent<TeamFilter>(); if (team && info.owner) team.teamIndex = info.owner.GetComponent<TeamComponent>().teamIndex;
            var damage = go.GetComponent<ProjectileDamage>(); damage.damage = info.damage; damage.crit = info.crit; damage.force = info.force;
            NetworkServer.Spawn(go);
        }
    }
}

namespace RoR2.Networking
{
    public static class NetworkManagerSystem
    {
        public static event Action<NetworkClient> onStartClientGlobal;
        internal static void StartClient(NetworkClient client) => onStartClientGlobal?.Invoke(client);
    }
}

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }
    public struct SerializableEntityStateType { public Type stateType { get; } public SerializableEntityStateType(Type stateType) { this.stateType = stateType; } }

    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float fixedAge;
        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool isAuthority => true; // one host, which has authority over its own body
        public RoR2.CharacterBody characterBody => GetComponent<RoR2.CharacterBody>();
        public RoR2.HealthComponent healthComponent => GetComponent<RoR2.HealthComponent>();
        public RoR2.CharacterMotor characterMotor => GetComponent<RoR2.CharacterMotor>();
        public RoR2.CharacterDirection characterDirection => GetComponent<RoR2.CharacterDirection>();
        public RoR2.InputBankTest inputBank => GetComponent<RoR2.InputBankTest>();
        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
    }
    public class Idle : EntityState { }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat, damageStat, moveSpeedStat, critStat;
        public override void OnEnter()
        {
            var body = characterBody;
            if (body) (attackSpeedStat, damageStat, moveSpeedStat, critStat) = (body.attackSpeed, body.damage, body.moveSpeed, body.crit);
        }
        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        /// <summary>
        /// Aim mode and animation calls do nothing here, unlike the game, which turns the body
        /// toward its aim and plays the named animation.
        /// </summary>
        protected void StartAimMode(float duration, bool snap = false) { }
        /// <summary>The bodies here carry no model, so no model child is found.</summary>
        protected Transform FindModelChild(string name) => null;
        protected void PlayAnimation(string layer, string state, string rateParam, float duration, float transition = 0) { }
        protected bool RollCrit() => RoR2.Util.CheckRoll(critStat);
    }
    public class BaseSkillState : BaseState { public RoR2.GenericSkill activatorSkillSlot; }
}

namespace EntityStates.VoidSurvivor
{
    public class VoidBlinkBase : BaseState
    {
        public string beginSoundString;
        public class VoidBlinkUp : VoidBlinkBase { }
    }
}

namespace EntityStates.VoidSurvivor.Weapon
{
    public class FireHandBeam : BaseSkillState { public string muzzle, animationLayerName, animationStateName, animationPlaybackRateParam, attackSoundString; }
}

namespace EntityStates.VoidSurvivor.CorruptMode
{
    /// <summary>The corrupt form: its override skill defs replace the four slots' skills while it lasts.</summary>
    public class CorruptMode : BaseState
    {
        public RoR2.Skills.SkillDef primaryOverrideSkillDef = RoR2.Game.CorruptOverrides[0], secondaryOverrideSkillDef = RoR2.Game.CorruptOverrides[1],
            utilityOverrideSkillDef = RoR2.Game.CorruptOverrides[2], specialOverrideSkillDef = RoR2.Game.CorruptOverrides[3];
        public override void OnEnter() => On.EntityStates.VoidSurvivor.CorruptMode.CorruptMode.RunOnEnter(this);
        public override void OnExit() => On.EntityStates.VoidSurvivor.CorruptMode.CorruptMode.RunOnExit(this);
        RoR2.GenericSkill[] Slots() { var s = GetComponent<RoR2.SkillLocator>(); return new[] { s.primary, s.secondary, s.utility, s.special }; }
        RoR2.Skills.SkillDef[] Overrides() => new[] { primaryOverrideSkillDef, secondaryOverrideSkillDef, utilityOverrideSkillDef, specialOverrideSkillDef };
        internal void OrigOnEnter()
        {
            base.OnEnter();
            var slots = Slots(); var defs = Overrides();
            for (int i = 0; i < 4; i++) slots[i].SetSkillOverride(this, defs[i], RoR2.SkillOverridePriority.Upgrade);
        }
        internal void OrigOnExit()
        {
            var slots = Slots(); var defs = Overrides();
            for (int i = 0; i < 4; i++) slots[i].UnsetSkillOverride(this, defs[i], RoR2.SkillOverridePriority.Upgrade);
        }
    }
}

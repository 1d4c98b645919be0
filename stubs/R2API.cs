// Stand-in for R2API: language tokens, reserved damage types and network prefab registration.
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => Tokens[key] = value;
    }

    public static class DamageAPI
    {
        static int reserved;
        public struct ModdedDamageType { internal int index; }
        /// <summary>Each call reserves a new type, distinct from every earlier one.</summary>
        public static ModdedDamageType ReserveDamageType() => new ModdedDamageType { index = ++reserved };
        public static void AddModdedDamageType(this ref DamageTypeCombo combo, ModdedDamageType type) =>
            combo.modded = (combo.modded ?? new int[0]).Append(type.index).ToArray();
    }

    public static class PrefabAPI
    {
        public static readonly HashSet<GameObject> NetworkPrefabs = new HashSet<GameObject>();
        /// <summary>
        /// This stub only records the prefab in a set, whereas R2API registers it with the game's
        /// networking.
        /// </summary>
        public static void RegisterNetworkPrefab(GameObject prefab) => NetworkPrefabs.Add(prefab);
    }
}

namespace R2API.Utils
{
    public enum CompatibilityLevel { NoNeedForSync, EveryoneMustHaveMod }
    public enum VersionStrictness { DifferentModVersionsAreOk, EveryoneNeedSameModVersion }
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Assembly)]
    public sealed class NetworkCompatibility : System.Attribute
    {
        public CompatibilityLevel CompatibilityLevel { get; }
        public VersionStrictness VersionStrictness { get; }
        public NetworkCompatibility(CompatibilityLevel level = CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness strictness = VersionStrictness.EveryoneNeedSameModVersion) { CompatibilityLevel = level; VersionStrictness = strictness; }
    }
}

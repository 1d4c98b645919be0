/*
 * Saves the stock and recharge progress of the special-slot alternates (choices 6 and 7) through
 * ProperSave's modded save data, along with any field projectiles still running, and restores both
 * on load. Gather runs on the server and writes each set as a JSON string under its own key.
 * Loaded parses them and starts coroutines that retry every 0.1s, up to 100 times, because player
 * bodies may not exist yet when loading ends. Players are matched across save and load by the
 * string Id builds, and restored stocks are also pushed to the owning client through SaveWire.
 */
using Newtonsoft.Json;
using ProperSave;
using RoR2;
using RoR2.Projectile;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace VoidFiendAlternates
{
    internal static class SaveBridge
    {
        [Serializable]
        public sealed class Record
        {
            public string User;
            public int Choice;
            public int Stock;
            public float Clock;
        }
        [Serializable]
        public sealed class FieldRecord
        {
            public string Owner;
            public int Mode, Pulse;
            public float X, Y, Z, Damage, Age;
            public bool Crit;
        }
        [Serializable]
        public sealed class Fields
        {
            public string Scene;
            public List<FieldRecord> Entries = new List<FieldRecord>();
        }
        const string Key = "com.valnetix.voidfiendalternates.special.v1";
        const string FieldsKey = "com.valnetix.voidfiendalternates.fields.v1";
        static bool installed;
        /// <summary>
        /// Returns null when no network user's master currently has this body, and Gather then
        /// leaves that field out of the save.
        /// </summary>
        internal static string OwnerId(CharacterBody b)
        {
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
                if (user.master && user.master.GetBody() == b) return Id(user);
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Install()
        {
            // The flag stops handlers from being added twice, or removed when they were never
            // added.
            if (installed) return;
            installed = true;
            global::ProperSave.SaveFile.OnGatherSaveData += Gather;
            Loading.OnLoadingEnded += Loaded;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Uninstall()
        {
            if (!installed) return;
            installed = false;
            global::ProperSave.SaveFile.OnGatherSaveData -= Gather;
            Loading.OnLoadingEnded -= Loaded;
        }

        /// <summary>
        /// Joins the three parts of the user id with colons. Records match only if the same string
        /// comes out at save time and at load time.
        /// </summary>
        static string Id(NetworkUser u) => u.id.value + ":" + u.id.strValue + ":" + u.id.subId;

        static void Gather(Dictionary<string, object> data)
        {
            if (!NetworkServer.active) return;
            List<Record> records = new List<Record>();
            foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
            {
                CharacterBody body = user.master ? user.master.GetBody() : null;
                GenericSkill skill = body ? body.skillLocator.special : null;
                AlternateSkillDef alt = skill ? skill.skillDef as AlternateSkillDef : null;
                // Skips players without an alternate special and any alternate below choice 6, so
                // only the two special-slot choices are stored.
                if (!alt || (int)alt.choice < 6) continue;
                records.Add(new Record { User = Id(user), Choice = (int)alt.choice, Stock = skill.stock,
                    Clock = skill.rechargeStopwatch });
            }
            data[Key] = JsonConvert.SerializeObject(records);
            Fields fields = new Fields { Scene = SceneManager.GetActiveScene().name };
            foreach (VoidProjectile field in VoidProjectile.Active)
            {
                // Save returns null for direct and burst modes and for ended or ownerless fields.
                // A null owner id also drops the entry.
                FieldRecord saved = field ? field.Save() : null;
                if (saved != null && saved.Owner != null) fields.Entries.Add(saved);
            }
            data[FieldsKey] = JsonConvert.SerializeObject(fields);
        }

        static void Loaded(global::ProperSave.SaveFile file)
        {
            if (!NetworkServer.active) return;
            try
            {
                string data = file.TryGetModdedData<string>(Key);
                // When there is no special record, nothing is restored, fields included, because
                // the fields key is read only after this point.
                if (string.IsNullOrEmpty(data)) return;
                List<Record> records = JsonConvert.DeserializeObject<List<Record>>(data);
                // A null list or more than 64 entries throws. The catch below logs a warning, and
                // field restore is skipped as well.
                if (records == null || records.Count > 64) throw new InvalidOperationException("Invalid saved player count");
                Plugin.Instance.StartCoroutine(Restore(records));
                string fieldData = file.TryGetModdedData<string>(FieldsKey);
                if (!string.IsNullOrEmpty(fieldData))
                    Plugin.Instance.StartCoroutine(RestoreFields(JsonConvert.DeserializeObject<Fields>(fieldData)));
            }
            catch (Exception error) { Plugin.Warn("Alternate special checkpoint rejected: " + error.Message); }
        }

        static IEnumerator Restore(List<Record> records)
        {
            // With 0.1s between passes, 100 attempts give bodies about ten seconds to spawn before
            // the leftovers are reported.
            for (int attempt = 0; attempt < 100 && records.Count > 0; attempt++)
            {
                for (int i = records.Count - 1; i >= 0; i--)
                {
                    Record r = records[i];
                    // An out-of-range choice, a negative stock, or a negative or non-finite clock
                    // drops the record without retrying.
                    if (r.Choice < 6 || r.Choice > 7 || r.Stock < 0 || r.Clock < 0 || float.IsNaN(r.Clock) || float.IsInfinity(r.Clock))
                    { records.RemoveAt(i); continue; }
                    foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
                    {
                        if (Id(user) != r.User) continue;
                        CharacterBody body = user.master ? user.master.GetBody() : null;
                        GenericSkill skill = body ? body.skillLocator.special : null;
                        AlternateSkillDef alt = skill ? skill.skillDef as AlternateSkillDef : null;
                        if (alt)
                        {
                            // The record is consumed once the player's special is any alternate,
                            // but its values are applied only when the choice matches. A
                            // non-alternate special leaves the record for a later pass.
                            if ((int)alt.choice == r.Choice)
                            {
                                // Stock is clamped to the current maximum and the stopwatch is
                                // capped at the recharge interval. A saved clock of 15 against a
                                // 12 second interval restores as 12.
                                skill.stock = Balance.ClampStock(r.Stock, skill.maxStock);
                                skill.rechargeStopwatch = Mathf.Min(r.Clock, skill.GetFinalRechargeInterval());
                                SaveWire.Send(user, r.Choice, skill.stock, skill.rechargeStopwatch);
                            }
                            records.RemoveAt(i);
                            break;
                        }
                    }
                }
                yield return new WaitForSeconds(.1f);
            }
            if (records.Count > 0) Plugin.Warn("Some saved alternate stocks could not be matched to a spawned body.");
        }

        static IEnumerator RestoreFields(Fields fields)
        {
            // A save from a different scene, or an unreadable fields object, restores no fields.
            if (fields == null || fields.Entries == null || fields.Scene != SceneManager.GetActiveScene().name) yield break;
            for (int attempt = 0; attempt < 100 && fields.Entries.Count > 0; attempt++)
            {
                for (int i = fields.Entries.Count - 1; i >= 0; i--)
                {
                    FieldRecord f = fields.Entries[i];
                    // Accepts only field modes 6-8, at most six pulses fired, ages from 0 to 4,
                    // and finite non-negative damage. Adding the coordinates to Age lets a single
                    // NaN or infinity check cover all four values.
                    if (f.Mode < 6 || f.Mode > 8 || f.Pulse < 0 || f.Pulse > 6 || f.Age < 0 || f.Age > 4 || f.Damage < 0 ||
                        float.IsNaN(f.Damage) || float.IsInfinity(f.Damage) || float.IsNaN(f.X + f.Y + f.Z + f.Age) ||
                        float.IsInfinity(f.X + f.Y + f.Z + f.Age)) { fields.Entries.RemoveAt(i); continue; }
                    foreach (NetworkUser user in NetworkUser.readOnlyInstancesList)
                    {
                        // An entry waits for its owner's body to exist. Entries still unmatched
                        // when the attempts run out are dropped without a warning.
                        if (Id(user) != f.Owner || !user.master) continue;
                        CharacterBody body = user.master.GetBody();
                        if (!body) continue;
                        GameObject field = UnityEngine.Object.Instantiate(Projectiles.Prefabs[f.Mode],
                            new Vector3(f.X, f.Y, f.Z), Quaternion.identity);
                        ProjectileController controller = field.GetComponent<ProjectileController>();
                        controller.SetOwner(body.gameObject);
                        controller.Networkowner = body.gameObject;
                        field.GetComponent<TeamFilter>().teamIndex = body.teamComponent.teamIndex;
                        ProjectileDamage damageState = field.GetComponent<ProjectileDamage>();
                        damageState.damage = f.Damage;
                        damageState.crit = f.Crit;
                        // Age and pulse count are set before the spawn, so the field resumes its
                        // schedule and does not repeat pulses it already fired.
                        field.GetComponent<VoidProjectile>().RestoreClock(f.Age, f.Pulse);
                        NetworkServer.Spawn(field);
                        fields.Entries.RemoveAt(i);
                        break;
                    }
                }
                yield return new WaitForSeconds(.1f);
            }
        }
    }
}

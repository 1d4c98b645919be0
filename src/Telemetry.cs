/*
 * Reports per-skill metrics. Each Event builds a key from the skill's slot, name and variant and
 * passes it to every Sample listener. With diagnostics on, it also adds the value to a running
 * total per key and metric, and the totals are logged and cleared at most once per 30 seconds of
 * unscaled time.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace VoidFiendAlternates
{
    public static class Telemetry
    {
        private static readonly Dictionary<string, double> totals = new Dictionary<string, double>();
        private static readonly string[] Slots = { "Primary", "Secondary", "Utility", "Special" };
        private static float last;

        public static event Action<string, string, float> Sample;

        public static void Event(Skill skill, bool corrupted, string metric, float value)
        {
            string key = "VoidFiendAlt." + Slots[Balance.Slot(skill)] + "." + skill + "." + (corrupted ? "Corrupted" : "Controlled");
            if (Sample != null)
                foreach (Action<string, string, float> listener in Sample.GetInvocationList())
                    try { listener(key, metric, value); } catch (Exception error) { Plugin.Warn("Telemetry listener failed: " + error.GetType().Name); }
            if (!Plugin.Diagnostics.Value) return;
            string id = key + "/" + metric;
            double sum; totals.TryGetValue(id, out sum);
            totals[id] = sum + value;
            // last starts at zero, so the first flush waits until unscaled time reaches 30 s.
            if (Time.unscaledTime - last < 30f) return;
            last = Time.unscaledTime;
            foreach (var item in totals) Plugin.Log("VFA_METRIC " + item.Key + "=" + item.Value.ToString(CultureInfo.InvariantCulture));
            totals.Clear();
        }

        internal static void Hit(Skill s, bool c, DamageInfo d)
        {
            // One hit reports its damage, a hit count, its proc coefficient and, on a crit, a crit
            // count.
            Event(s, c, "raw-direct-damage", d.damage); Event(s, c, "hit", 1f); Event(s, c, "proc-weight", d.procCoefficient);
            if (d.crit) Event(s, c, "crit", 1f);
        }
    }
}

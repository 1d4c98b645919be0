/*
 * Builds and animates violet line effects on a projectile. Start creates four child lines and, for
 * modes below 6, a fading trail. Each Update rewrites every enabled line's points from the mode
 * and elapsed age. Set mode before Start runs, because the trail is only created there.
 */
using UnityEngine;

namespace VoidFiendAlternates
{
    /// <summary>
    /// Void-violet 3-D line writhe attached to a visible projectile.
    /// modes: 0-5 bodies, 6 Quarantine, 7 large Unleashed, 8 small Unleashed.
    /// </summary>
    public sealed class VoidProjectileVisual : MonoBehaviour
    {
        public int mode;
        LineRenderer[] lines;
        TrailRenderer trail;
        float age;

        void Start()
        {
            lines = new LineRenderer[4];
            for (int i = 0; i < 4; i++)
                lines[i] = Visuals.Layer(transform, "Void filament " + i, i == 0 ? 0.24f : i == 1 ? 0.065f : 0.12f, false);
            if (mode < 6)
            {
                var wake = new GameObject("Void wake");
                wake.transform.SetParent(transform, false);
                trail = wake.AddComponent<TrailRenderer>();
                trail.sharedMaterial = Visuals.Material;
                // Material is a Unity object, so the trail is enabled only while the shared
                // material exists.
                trail.enabled = Visuals.Material;
                trail.time = mode < 2 ? 0.085f : 0.14f;
                trail.minVertexDistance = 0.3f;
                trail.startWidth = mode < 2 ? 0.25f : 0.48f;
                trail.endWidth = 0f;
                // Odd modes take the reversed color, and ReducedFlash picks 0.35 over 0.55; the
                // end copy with alpha 0 fades the tail out.
                var c = Visuals.Color(mode % 2 == 1, Plugin.ReducedFlash.Value ? 0.35f : 0.55f);
                trail.startColor = c;
                c.a = 0f;
                trail.endColor = c;
                trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                trail.receiveShadows = false;
            }
        }

        void Update()
        {
            // Skips frames until Start has built the lines.
            if (lines == null) return;
            age += Time.deltaTime;
            bool cage = mode >= 6;
            // Mode 8 and every odd mode reverse the tint and the cage spiral direction.
            bool reverse = mode == 8 || mode % 2 == 1;
            float area = mode == 6 ? 8f : mode == 7 ? 10f : 3f;
            for (int l = 0; l < 4; l++)
            {
                var line = lines[l];
                line.enabled = Visuals.Material && (!Plugin.LowDensity.Value || l < 2);
                if (!line.enabled) continue;
                int segments = Plugin.LowDensity.Value ? 25 : 49;
                line.positionCount = segments;
                Visuals.Tint(line, reverse, l == 0 ? 0.4f : 0.8f, l == 1);
                for (int i = 0; i < segments; i++)
                {
                    // The float divisor makes u run from 0 to 1 inclusive, so theta ends on a full
                    // turn and rings close.
                    float u = i / (segments - 1f);
                    float theta = u * Mathf.PI * 2f;
                    Vector3 p;
                    if (cage)
                    {
                        // Two circumferential bands outline the cage; the other
                        // lines spiral outward from the centre.
                        float radius = l < 2 ? area : area * (0.12f + 0.75f * u);
                        if (l >= 2)
                            theta += age * (reverse ? -3f : 2f) + (l - 2) * Mathf.PI + u * 7f;
                        p = new Vector3(Mathf.Cos(theta) * radius,
                            0.1f + (l < 2 ? 0f : Mathf.Sin(u * Mathf.PI) * 0.5f),
                            Mathf.Sin(theta) * radius);
                        // The shape is laid out in world axes; the line positions are local.
                        p = transform.InverseTransformDirection(p);
                    }
                    else if (mode < 4)
                    {
                        float length = mode < 2 ? 2.5f : 3.4f;
                        // Runs along local z from length behind to 0.8 ahead, following the
                        // projectile's facing.
                        if (l < 2) p = new Vector3(0f, 0f, Mathf.Lerp(-length, 0.8f, u));
                        else
                        {
                            // The helix radius is zero at both ends and peaks mid-length.
                            float r = Mathf.Sin(u * Mathf.PI) * (mode < 2 ? 0.22f : 0.42f);
                            theta = u * 10f + age * 12f + (l - 2) * Mathf.PI;
                            p = new Vector3(Mathf.Cos(theta) * r, Mathf.Sin(theta) * r, Mathf.Lerp(-length, 0.7f, u));
                        }
                    }
                    else
                    {
                        // Two spinning rings: one vertical, one horizontal.
                        float radius = 0.55f;
                        float spin = theta + age * 4f;
                        p = l < 2 ? new Vector3(Mathf.Cos(spin) * radius, Mathf.Sin(spin) * radius, 0f)
                                  : new Vector3(Mathf.Cos(spin) * radius, 0f, Mathf.Sin(spin) * radius);
                    }
                    line.SetPosition(i, p);
                }
            }
        }
    }
}
